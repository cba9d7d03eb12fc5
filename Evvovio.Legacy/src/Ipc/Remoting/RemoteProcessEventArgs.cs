namespace Evvovio.Legacy.Ipc.Remoting;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Provides data for the <see cref="RemoteSender.StartRemoteProcess"/> event.
/// </summary>
[ComVisible(false)]
public class RemoteProcessEventArgs : EventArgs
{
    /// <summary>
    /// Gets or sets the path of the remote process to start.
    /// </summary>
    public string ProcessPath { get; set; }

    /// <summary>
    /// Gets or sets the process arguments.
    /// </summary>
    public string Arguments { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the event
    /// was handled if the remote process must not be started by the remote interface.
    /// </summary>
    public bool Handled { get; set; }

    /// <summary>
    /// Gets or sets the timeout time span to wait for the remote sides connection. Default is 10 sec.
    /// </summary>
    public TimeSpan StartupTimeout { get; set; } = TimeSpan.FromSeconds(10);
}
