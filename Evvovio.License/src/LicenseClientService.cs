/*
 * Handles licenses on the client side: it checks the module rules of the current license locally,
 * then asks a server connector to grant the license. Granted module ids are recorded in a set, and
 * AcquiredModulesChanged is raised when that set changes. Acquiring base module 0 also records
 * every module whose count for that license kind is null and whose terminal list allows this
 * terminal. The first granted floating license starts a one-minute keep-alive through the
 * recurring task service.
 */
using Evvovio.Core.RecurringTasks;

namespace Evvovio.License
{
    public class LicenseClientService : LicenseServiceBase, ILicenseClientService
    {
        private readonly ILicenseServerConnector serverConnector;
        private readonly IRecurringTaskService recurringTaskService;
        private readonly Lazy<RecurringTask> keepAliveTask;
        private readonly HashSet<int> acquiredModules = new HashSet<int>();

        public LicenseClientService(ILicenseServerConnector licenseServerConnection, IRecurringTaskService recurringTaskService)
        {
            serverConnector = licenseServerConnection;
            this.recurringTaskService = recurringTaskService;
            CurrentLicense = serverConnector.GetLicense();
            // Created lazily so the keep-alive starts only once a floating license is held; the
            // true argument makes creation thread-safe.
            keepAliveTask = new Lazy<RecurringTask>(() => new RecurringTask(() => serverConnector.KeepAlive(), new IntervalRecurrence(TimeSpan.FromMinutes(1))), true);
        }

        public event EventHandler? AcquiredModulesChanged;

        public int TerminalNumber { get; set; }

        /// <summary>
        /// Exposes the live set, so callers see later changes.
        /// </summary>
        public IEnumerable<int> AcquiredModules => acquiredModules;

        /// <summary>
        /// The checks run in order. A module already held returns Ok with no server call; then come
        /// a missing license, a module that is absent or has zero workstation licenses, and the
        /// terminal list, where an empty list allows every terminal. A null count passes the local
        /// check and is left to the server.
        /// </summary>
        public LicenseAcquirationResult AcquireWorkstationLicense(int moduleId, bool force)
        {
            if (acquiredModules.Contains(moduleId))
            {
                return LicenseAcquirationResult.Ok;
            }

            if (CurrentLicense == null)
            {
                return LicenseAcquirationResult.NoLicense;
            }

            var module = CurrentLicense.Data.Modules.FirstOrDefault(x => x.Id == moduleId);
            if (module == null || module.WorkstationLicenses == 0)
            {
                return LicenseAcquirationResult.NoRemainingWorkstationLicenses;
            }

            if (module.Terminals.Count > 0 && !module.Terminals.Contains(TerminalNumber))
            {
                return LicenseAcquirationResult.TerminalNotAllowed;
            }

            var result = serverConnector.AcquireWorkstationLicense(moduleId, force);
            if (result == LicenseAcquirationResult.Ok)
            {
                // For example, with modules 0 (count 3), 5 (count null, no terminals) and 7 (count
                // 2), acquiring 0 records {0, 5}.
                AddModule(moduleId, x => x.WorkstationLicenses == null);
            }
            return result;
        }

        public LicenseAcquirationResult AcquireFloatingLicense(int moduleId)
        {
            if (acquiredModules.Contains(moduleId))
            {
                return LicenseAcquirationResult.Ok;
            }

            if (CurrentLicense == null)
            {
                return LicenseAcquirationResult.NoLicense;
            }

            var module = CurrentLicense.Data.Modules.FirstOrDefault(x => x.Id == moduleId);
            if (module == null || module.FloatingLicenses == 0)
            {
                return LicenseAcquirationResult.NoRemainingFloatingLicenses;
            }

            if (module.Terminals.Count > 0 && !module.Terminals.Contains(TerminalNumber))
            {
                return LicenseAcquirationResult.TerminalNotAllowed;
            }

            var result = serverConnector.AcquireFloatingLicense(moduleId);
            if (result == LicenseAcquirationResult.Ok)
            {
                AddModule(moduleId, x => x.FloatingLicenses == null);

                // ensure that the keep alive is running
                if (!keepAliveTask.IsValueCreated)
                {
                    recurringTaskService.AddTask(keepAliveTask.Value);
                }

            }
            return result;
        }

        /// <summary>
        /// Clears every recorded module, workstation ones included, after telling the server.
        /// </summary>
        public void ReleaseAllFloatingModules()
        {
            serverConnector.ReleaseAllFloatingModules();
            if (acquiredModules.Count > 0)
            {
                acquiredModules.Clear();
                AcquiredModulesChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public void ReleaseFloatingModule(int moduleId)
        {
            if (CurrentLicense == null)
            {
                return;
            }

            // Releasing base module 0 also drops the modules recorded with it, which are those
            // whose floating count is null.
            if (moduleId == 0)
            {
                foreach (var module in CurrentLicense.Data.Modules)
                {
                    if ((module.Id != 0) && module.FloatingLicenses == null)
                    {
                        acquiredModules.Remove(module.Id);
                    }
                }
            }
            else
            {
                var module = CurrentLicense.Data.Modules.FirstOrDefault(x => x.Id == moduleId);
                // A module with a null count rides on the base license, so it is not released on
                // its own and the server is not called.
                if (module != null && module.FloatingLicenses == null)
                {
                    return;
                }
            }


            // The event is raised only when moduleId itself was recorded, even if dependent
            // modules were dropped above.
            if (acquiredModules.Remove(moduleId))
            {
                AcquiredModulesChanged?.Invoke(this, EventArgs.Empty);
            }

            serverConnector.ReleaseFloatingModule(moduleId);
        }

        public override LicenseValidationResult ValidateLicense()
        {
            return serverConnector.ValidateLicense();
        }

        public override LicenseValidationResult ActivateLicense(Evvovio.License.License license)
        {
            var result = serverConnector.ActivateLicense(license);
            // Reloads the license so that later acquisitions check the newly activated modules.
            CurrentLicense = serverConnector.GetLicense();
            return result;
        }

        private void AddModule(int moduleId, Func<LicenseModule, bool> dependsOnBaseLicense)
        {
            acquiredModules.Add(moduleId);

            // if base module is added, add the modules that depend on the base license
            if (moduleId == 0 && CurrentLicense != null)
            {
                foreach (var module in CurrentLicense.Data.Modules)
                {
                    if (dependsOnBaseLicense(module))
                    {
                        if (module.Terminals.Contains(TerminalNumber) || module.Terminals.Count == 0)
                        {
                            acquiredModules.Add(module.Id);
                        }
                    }
                }
            }

            AcquiredModulesChanged?.Invoke(this, EventArgs.Empty);
        }

    }
}
