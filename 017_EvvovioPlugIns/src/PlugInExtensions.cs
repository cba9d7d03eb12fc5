using System;
using Evvovio.Core;

namespace Evvovio.PlugIns;

public static class PlugInExtensions
{
    #region Public methods

    public static string GetPluginDetails(this IPlugIn plugin)
    {
        ArgumentGuard.ThrowIfNull(plugin);

        var type = plugin.GetType();
        var assembly = type.Assembly.GetName();

        return $"name \"{plugin.Name}\", class \"{type.Name}\", assembly \"{assembly.Name}\", version \"{assembly.Version}\"";
    }

    #endregion
}
