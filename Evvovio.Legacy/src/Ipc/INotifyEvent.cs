using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc
{
    /// <summary>
    /// The events of <see cref="AnonymousPipeClient"/> for COM clients.
    /// </summary>
    [ComVisible(true)]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface INotifyEvent
    {
        void Notify(string message);
    }
}
