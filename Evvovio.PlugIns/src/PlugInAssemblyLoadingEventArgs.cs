using System.Collections.Generic;
using System.ComponentModel;
using Evvovio.Core;

namespace Evvovio.PlugIns;

public class PlugInAssemblyLoadingEventArgs : CancelEventArgs
{
    #region Public properties

    /// <summary>
    /// Gets or inits the file system path for the assembly that will be loaded.
    /// </summary>
    public string? AssemblyPath { get; init; }

    /// <summary>
    /// Module names expected from the assembly at AssemblyPath; null when none were supplied.
    /// Setting Cancel skips the load.
    /// </summary>
    public IList<string>? PlugInNames { get; init; }

    #endregion
}
