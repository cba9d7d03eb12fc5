/*
 * Maps the maintenance flag of MaintenanceService to a health status: Unhealthy while maintenance
 * mode is on, Healthy otherwise. Both results carry the running server's assembly version, the
 * minimum server version and the flag itself as string data, so a probe can see why the status was
 * chosen.
 */
using Evvovio.Core.Localization;
using SeldaRen.Localization;
using SeldaRen.Maintenance;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace SeldaRen.HealthCheck
{
    /// <summary>
    /// Liefert den Status über den Wartungsmodus.
    /// </summary>
    public class MaintenanceHealthCheck : IHealthCheck
    {
        private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;

        private readonly MaintenanceService maintenanceService;

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="MaintenanceHealthCheck"/>.
        /// </summary>
        public MaintenanceHealthCheck(MaintenanceService maintenanceService)
        {
            this.maintenanceService = maintenanceService;
        }

        /// <inheritdoc/>
        public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            // Every value is stored as a string; the flag appears as "True" or "False". The
            // current version comes from the static method and the minimum version from the
            // instance.
            var data = new Dictionary<string, object>
            {
                { "version", MaintenanceService.GetCurrentServerAssemblyVersion().ToString() },
                { "minimumVersion", maintenanceService.GetMinServerVersion().ToString() },
                { "isInMaintenanceMode", maintenanceService.MaintenanceMode.ToString() },
            };

            if (maintenanceService.MaintenanceMode)
            {
                // Null is passed as the exception, so the Unhealthy result carries only the
                // message and the data.
                return Task.FromResult(HealthCheckResult.Unhealthy(Localizer.Localize("Maintenance mode enabled!"), null, new ReadOnlyDictionary<string, object>(data)));
            }

            return Task.FromResult(HealthCheckResult.Healthy(Localizer.Localize("Maintenance mode disabled."), new ReadOnlyDictionary<string, object>(data)));
        }
    }
}
