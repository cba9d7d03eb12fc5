using System.Diagnostics;

namespace Evvovio.Legacy
{
    /// <summary>
    /// Starts processes with drive-mapped paths.
    /// </summary>
    public interface IProcess
    {
        Process Create(string path, string arguments = null);

        Process Start(string path, string arguments = null);

        bool TryStart(string path, string arguments);
    }
}
