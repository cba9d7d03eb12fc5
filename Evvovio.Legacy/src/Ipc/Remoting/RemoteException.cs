namespace Evvovio.Legacy.Ipc.Remoting;

using System;

/// <summary>
/// Exception which cannot be deserialized on receiver side is wrapped within this exception.
/// </summary>
[Serializable]
public class RemoteException : Exception
{
    /// <summary>
    /// Intializes a new instance of the <see cref="RemoteException"/> class.
    /// </summary>
    public RemoteException()
    {
    }

    /// <summary>
    /// Intializes a new instance of the <see cref="RemoteException"/> class.
    /// </summary>
    /// <param name="message">Message for exception.</param>
    public RemoteException(string message)
        : base(message)
    {
    }

    /// <summary>
    /// Intializes a new instance of the <see cref="RemoteException"/> class.
    /// </summary>
    /// <param name="message">Message for exception.</param>
    /// <param name="innerException">Inner exception.</param>
    public RemoteException(string message, Exception innerException)
        : base(message, innerException)
    {
    }
}
