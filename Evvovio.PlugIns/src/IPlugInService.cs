using System;
using System.Collections.Generic;

namespace Evvovio.PlugIns;

/// <summary>
/// Holds the loaded plug-ins.
/// </summary>
public interface IPlugInService
{
    /// <summary>
    /// Raised before a plug-in assembly is loaded; setting Cancel skips the load.
    /// </summary>
    event EventHandler<PlugInAssemblyLoadingEventArgs> AssemblyLoading;

    /// <summary>
    /// Gets the loaded plug-ins.
    /// </summary>
    IEnumerable<IPlugIn> PlugIns { get; }

    /// <summary>
    /// Hands the built service provider on to the plug-ins.
    /// </summary>
    void UseServices(IServiceProvider serviceProvider);
}
