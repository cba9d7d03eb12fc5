// Stand-in for the Windows-only package Microsoft.Win32.SystemEvents (used where UseStandIns is
// true, see Directory.Build.props), with only what 001 uses: SessionEnding handlers can be added
// and removed. This machine has no Windows session, so nothing raises the event.
namespace Microsoft.Win32;

/// <summary>
/// The Windows session events.
/// </summary>
public sealed class SystemEvents
{
    private SystemEvents()
    {
    }

    /// <summary>
    /// Raised when the user logs off or the system shuts down; never raised here.
    /// </summary>
    public static event SessionEndingEventHandler SessionEnding;
}

public delegate void SessionEndingEventHandler(object sender, SessionEndingEventArgs e);

/// <summary>
/// Why the session ends.
/// </summary>
public class SessionEndingEventArgs : EventArgs
{
    public SessionEndingEventArgs(SessionEndReasons reason)
    {
        Reason = reason;
    }

    public SessionEndReasons Reason { get; }
}

public enum SessionEndReasons
{
    Logoff = 1,
    SystemShutdown = 2
}
