namespace Evvovio.PlugIns.Requirements;

/// <summary>
/// The kind of process that loads plug-ins.
/// </summary>
public enum ProcessType
{
    Server,
    Client,
}
