using System.ComponentModel;
using System.Diagnostics;
using Serilog;

namespace Evvovio.Legacy.Extensions
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// Starts the process; false if it could not be started.
        /// </summary>
        public static bool TryStart(this Process process)
        {
            try
            {
                return process.Start();
            }
            catch (Win32Exception e)
            {
                Log.Warning(e, "Der Prozess {FileName} konnte nicht gestartet werden.", process.StartInfo.FileName);
                return false;
            }
        }
    }
}
