/*
 * Answers a health probe with Healthy whenever it completes, along with a localized local-mode
 * message. The data holds the INI path from the registered IEvvovioRegistry and a marker built
 * from the machine name and the OS session ID.
 */
using Evvovio.Core.Localization;
using Evvovio.Legacy.Settings;
using SeldaRen.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace SeldaRen.HealthCheck
{
    /// <summary>
    /// Liefert den Status über den lokalen Modus.
    /// </summary>
    public class LocalModeHealthCheck : IHealthCheck
    {
        private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;

        private readonly IServiceProvider serviceProvider;

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="LocalModeHealthCheck"/>.
        /// </summary>
        public LocalModeHealthCheck(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        /// <inheritdoc/>
        public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            // For example, machine "HOST1" in session 2 gives "HOST1#2", which tells apart
            // instances running in different sessions on one machine.
            var machineName = $"{Environment.MachineName}#{Process.GetCurrentProcess().SessionId}";
            // The registry is resolved on every call, and a missing registration throws here; a
            // null path becomes an empty string so the data never holds null.
            var iniPath = serviceProvider.GetRequiredService<IEvvovioRegistry>().IniPath ?? string.Empty;

            var data = new Dictionary<string, object>
            {
                { nameof(IEvvovioRegistry.IniPath), iniPath },
                { "machineName", machineName },
            };

            // No asynchronous work is done, so an already completed task is returned.
            return Task.FromResult(HealthCheckResult.Healthy(Localizer.Localize("LocalMode enabled."), new ReadOnlyDictionary<string, object>(data)));
        }
    }
}
