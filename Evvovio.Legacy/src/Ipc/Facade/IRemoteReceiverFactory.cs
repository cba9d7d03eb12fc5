/*
 * COM-visible factory that builds receivers over an ITwoWayIpc connection for a facade object;
 * each comes back as IDisposable.
 */
using System;
using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc.Facade
{
    [ComVisible(true)]
    public interface IRemoteReceiverFactory
    {
        IDisposable CreateReceiver(ITwoWayIpc twoWayIpcInstance, object facadeInstance);

        IDisposable CreateReceiverByType(string interfaceName, ITwoWayIpc twoWayIpcInstance, object facadeInstance);
    }
}
