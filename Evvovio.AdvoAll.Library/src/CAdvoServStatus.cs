/*
 * Reports whether a Windows service, found by either its configured service name or its display
 * name, is installed and whether it is currently running.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceProcess;

namespace Evvovio.AdvoAll.Library
{
    public sealed class CAdvoServStatus
    {
        private CAdvoServStatus()
        {
        }

        public static bool IsRunning()
        {
            bool result;

            var lController = GetService();

            try
            {
                // Reading Status can throw InvalidOperationException, for instance when the
                // service no longer exists, and that case counts as not running.
                result = lController is object && lController.Status == ServiceControllerStatus.Running;
            }
            catch (System.InvalidOperationException)
            {
                result = false;
            }

            return result;
        }

        public static bool IsInstalled()
        {
            return GetService() is object;
        }

        private static ServiceController GetService()
        {
            var lServices = ServiceController.GetServices();
            // Both names are compared case-sensitively; the first service matching either one
            // wins, and null means none matched.
            return lServices.Where(sc => sc.ServiceName.Equals(CConstants.AdvoServServiceName, StringComparison.InvariantCulture) || sc.DisplayName.Equals(CConstants.AdvoServDisplayName, StringComparison.InvariantCulture)).FirstOrDefault();
        }
    }
}
