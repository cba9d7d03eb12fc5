/*
 * Adapts plain delegates to IValueConverter so a conversion can be given as a lambda. Convert
 * hands only the value to the forward delegate and ignores target type, parameter and culture.
 * ConvertBack does the same with the optional back delegate. The forward delegate is required at
 * construction, while the back delegate may be left out, in which case back conversion throws.
 */
namespace Evvovio.UI.Wpf.Converters;

using System;
using System.Globalization;
using System.Windows.Data;
using Core;
using Core.Localization;
using JetBrains.Annotations;

public class RelayConverter : IValueConverter
{
    #region Felder

    private static readonly ILocalizationService Localizer = Evvovio.UI.Wpf.Localization.Localizer.Instance;

    private readonly Func<Object?, Object?>       simpleConversion;
    /// <summary>
    /// Null when no back conversion was supplied; checked on every ConvertBack call.
    /// </summary>
    private readonly Func<Object?, Object?>?      simpleBackConversion;

    #endregion

    #region Konstruktoren

    /// <summary>
    /// Converter for use in XAML, when no code behind is available e.g. in Silverlight.
    /// </summary>
    /// <param name="simpleConversion">The function that converts the value.</param>
    /// <param name="simpleBackConversion"></param>
    public RelayConverter(Func<Object?, Object?> simpleConversion, Func<Object?, Object?>? simpleBackConversion = null)
    {
        ArgumentGuard.ThrowIfNull(simpleConversion, nameof(simpleConversion));

        this.simpleConversion = simpleConversion;
        this.simpleBackConversion = simpleBackConversion;
    }
    #endregion

    #region Methoden

    /// <inheritdoc/> 
    public Object Convert(Object? value, Type targetType, Object? parameter, CultureInfo culture)
    {
        return simpleConversion.Invoke(value);
    }

    /// <inheritdoc/> 
    public Object ConvertBack(Object? value, Type targetType, Object? parameter, CultureInfo culture)
    {
        if (simpleBackConversion == null)
        {
            // A TwoWay or OneWayToSource binding that writes to its source ends here when no back
            // delegate exists.
            throw new NotSupportedException(Localizer.Localize("No back conversion delegate was specified."));
        }

        return simpleBackConversion.Invoke(value);
    }
    #endregion
}
