namespace Evvovio.Legacy.Ipc.Remoting;

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

/// <summary>
/// Represents a remote call.
/// </summary>
[ComVisible(false)]
public class RemoteCall
{
    /// <summary>
    /// Gets or sets the call identifier.
    /// </summary>
#pragma warning disable CA1720
    public Guid CallId { get; set; }
#pragma warning restore CA1720

    /// <summary>
    /// Gets or sets the class name.
    /// </summary>
    public string ClassName { get; set; }

    /// <summary>
    /// Gets or sets the name of the method to call.
    /// </summary>
    public string MethodName { get; set; }

    /// <summary>
    /// Gets or sets the index of method to call.
    /// </summary>
    public int MethodIndex { get; set; }

#pragma warning disable CA2227
    /// <summary>
    /// Gets the arguments for the call.
    /// </summary>
    public IList<object> Arguments { get; } = new List<object>();
#pragma warning restore CA2227
}
