/*
 * COM-visible factory that builds senders over an ITwoWayIpc connection; each sender calls
 * IWaiting.WaitAction while it waits for remote answers.
 */
using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc.Facade
{
    [ComVisible(true)]
    public interface IRemoteSenderFactory
    {
        IEvvovioClientFacade CreateSender(ITwoWayIpc twoWayIpcInstance, IWaiting waitingInstance);

        object CreateSenderByType(string interfaceName, ITwoWayIpc twoWayIpcInstance, IWaiting waitingInstance);
    }
}
