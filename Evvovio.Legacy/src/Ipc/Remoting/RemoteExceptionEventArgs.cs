namespace Evvovio.Legacy.Ipc.Remoting;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;

/// <summary>
/// Provides data for creating the exception of a failed remote call.
/// </summary>
[ComVisible(false)]
public class RemoteExceptionEventArgs : EventArgs
{
    /// <summary>
    /// Initializes a new instance of the <see cref="RemoteExceptionEventArgs"/> class.
    /// </summary>
    /// <param name="exceptionMessage">Message of the exception.</param>
    /// <param name="exceptionTypeHierarchy">Type name hierarchy of exception to construct.</param>
    internal RemoteExceptionEventArgs(
        string exceptionMessage,
        IEnumerable<string> exceptionTypeHierarchy)
    {
        // The message is not checked and may be null.
        this.ExceptionMessage = exceptionMessage;
        // The hierarchy is copied, so later changes to the source list do not show here. A null
        // sequence throws ArgumentNullException.
        this.ExceptionTypeHierarchy = exceptionTypeHierarchy.ToList();
    }

    /// <summary>
    /// Gets the exception message.
    /// </summary>
    public string ExceptionMessage { get; }

    /// <summary>
    /// Gets the exception type hierarchy.
    /// </summary>
    public IReadOnlyList<string> ExceptionTypeHierarchy { get; }

    /// <summary>
    /// Gets or sets the exception.
    /// </summary>
    public Exception Exception { get; set; }
}
