namespace Evvovio.Legacy.Ipc.Remoting;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Represents the result of a remote call.
/// </summary>
[ComVisible(false)]
public class RemoteCallResult
{
    /// <summary>
    /// Gets or sets the call identifier.
    /// </summary>
#pragma warning disable CA1720
    public Guid CallId { get; set; }
#pragma warning restore CA1720

    /// <summary>
    /// Gets or sets the result.
    /// </summary>
    public object Result { get; set; }

    /// <summary>
    /// Gets or sets the exception message, if an exception occured on receiver side. Must only be
    /// set when <see cref="RemoteReceiver.SetException"/> was called.
    /// </summary>
    public string ExceptionMessage { get; set; }

#pragma warning disable CA2227
    /// <summary>
    /// Gets the exception type hierarchy of the exception occured on the receiver side. Must only
    /// be set when <see cref="RemoteReceiver.SetException"/> was called.
    /// </summary>
    public IList<string> ExceptionTypeHierarchy { get; } = new List<string>();
#pragma warning restore CA2227
}
