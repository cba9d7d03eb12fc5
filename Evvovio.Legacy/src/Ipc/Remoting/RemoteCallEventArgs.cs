namespace Evvovio.Legacy.Ipc.Remoting;

using System;
using System.Runtime.InteropServices;

/// <summary>
/// Provides data for the RemoteReceiver.Called event.
/// </summary>
[ComVisible(false)]
public class RemoteCallEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteCallEventArgs"/> class.
    /// </summary>
    /// <param name="remoteCall">Call instance.</param>
    internal RemoteCallEventArgs(RemoteCall remoteCall) => this.Call = remoteCall;

    /// <summary>
    /// Gets the remote call instance.
    /// </summary>
    public RemoteCall Call { get; }

    /// <summary>
    /// Gets or sets the return value for calling a us registered method.
    /// </summary>
    /// <remarks>Only methods supported that returns simple values.</remarks>
    public object Result { get; set; }
}
