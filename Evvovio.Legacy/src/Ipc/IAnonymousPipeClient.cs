using System;
using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc
{
    [ComVisible(true)]
    public interface IAnonymousPipeClient : ITwoWayIpc, IDisposable
    {
        /// <summary>
        /// Connects to the pipes of <see cref="AnonymousPipeServer.Handles"/> ("out:in").
        /// </summary>
        void Init(string handleString);
    }
}
