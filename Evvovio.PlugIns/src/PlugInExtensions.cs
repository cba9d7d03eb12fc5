/*
 * Formats a plug-in's name with its runtime class, assembly name and assembly version into one
 * descriptive string.
 */
using System;
using Evvovio.Core;

namespace Evvovio.PlugIns;

public static class PlugInExtensions
{
    #region Public methods

    public static string GetPluginDetails(this IPlugIn plugin)
    {
        ArgumentGuard.ThrowIfNull(plugin);

        // GetType returns the concrete runtime class, so a derived plug-in reports its own class
        // and assembly.
        var type = plugin.GetType();
        var assemblyName = type.Assembly.GetName();

        return $"name \"{plugin.Name}\", class \"{type.Name}\", assembly \"{assemblyName.Name}\", version \"{assemblyName.Version}\"";
    }

    #endregion
}
