using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc.Facade
{
    /// <summary>
    /// The facade of the client process that the legacy program calls; its methods are not in this repository.
    /// </summary>
    [ComVisible(true)]
    public interface IEvvovioClientFacade
    {
    }
}
