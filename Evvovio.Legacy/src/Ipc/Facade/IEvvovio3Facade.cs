using System.Runtime.InteropServices;

namespace Evvovio.Legacy.Ipc.Facade
{
    /// <summary>
    /// The facade of the legacy program Evvovio3.exe; its methods are not in this repository.
    /// </summary>
    [ComVisible(true)]
    public interface IEvvovio3Facade
    {
    }
}
