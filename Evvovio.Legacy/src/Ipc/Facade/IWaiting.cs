using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc.Facade
{
    /// <summary>
    /// Called by a sender while it waits for the answer of a remote call.
    /// </summary>
    [ComVisible(true)]
    public interface IWaiting
    {
        void WaitAction();
    }
}
