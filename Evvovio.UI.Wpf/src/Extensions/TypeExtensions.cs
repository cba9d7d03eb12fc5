/*
 * Resolves a WPF PropertyPath against a type by reflection and returns the PropertyInfo of its
 * last segment. The path is split on dots, and each segment is looked up on the property type that
 * the previous segment produced. A segment holding an index in parentheses, such as "(0)", is
 * taken from the path's PathParameters instead.
 */
namespace Evvovio.UI.Wpf.Extensions;

using System;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using Core;
using Core.Extensions;
using JetBrains.Annotations;
using Serilog;
using Core.Logging;

public static class TypeExtensions
{
    #region Felder

    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    /// <summary>
    /// Captures only the digits between parentheses: "(1)" yields "1", since the lookbehind and
    /// lookahead leave the parentheses out of the match.
    /// </summary>
    private static readonly Regex PathParameterRegex = new(@"(?<=\()[0-9]+(?=\))", RegexOptions.Compiled);

    #endregion

    #region Methoden

    [PublicAPI]
    public static PropertyInfo? GetProperty(this Type type, PropertyPath propertyPath)
    {
        ArgumentGuard.ThrowIfNull(type, nameof(type));
        ArgumentGuard.ThrowIfNull(propertyPath, nameof(propertyPath));

        var currentType    = type;
        var properties     = propertyPath.Path.Split('.');
        PropertyInfo? info = null;

        foreach (var property in properties)
        {
            info = currentType.GetPropertyIncludingInterface(property);
            if (info is null)
            {
                var match = PathParameterRegex.Match(property);
                if (match.Success &&
                    Int32.TryParse(match.Value, out var index) &&
                    index >= 0 &&
                    index < propertyPath.PathParameters.Count)
                {
                    // An index outside PathParameters, or an entry that is not a PropertyInfo,
                    // leaves info null.
                    info = propertyPath.PathParameters[index] as PropertyInfo;
                }
            }

            // Any unresolved segment ends the walk with a warning and a null result, even when
            // earlier segments matched.
            currentType = info?.PropertyType;
            if (currentType is null)
            {
                Log.Warning("No property found for type " + type.FullName + " and path " + propertyPath.Path);
                
                return null;
            }
        }

        return info;
    }
    #endregion
}
