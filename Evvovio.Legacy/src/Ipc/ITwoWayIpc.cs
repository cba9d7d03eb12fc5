using System;
using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc
{
    /// <summary>
    /// A connection to another process that sends messages and notifies of received ones.
    /// </summary>
    [ComVisible(true)]
    public interface ITwoWayIpc
    {
        event NotifyHandler Notify;

        event EventHandler ConnectionLost;

        bool IsConnected { get; }

        void SendMessage(string message);
    }
}
