namespace Evvovio.PlugIns;

/// <summary>
/// A plug-in that the <see cref="IPlugInService"/> loads.
/// </summary>
public interface IPlugIn
{
    /// <summary>
    /// Gets the name of the plug-in.
    /// </summary>
    string Name { get; }

    /// <summary>
    /// Gets the description of the plug-in.
    /// </summary>
    string Description { get; }
}
