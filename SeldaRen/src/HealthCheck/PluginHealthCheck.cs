/*
 * Reports every plugin from IPlugInService as health data keyed by plugin name, each with its
 * description, class name, assembly name and assembly version. The status is Healthy whenever the
 * check completes; an empty plugin list yields Healthy with empty data.
 */
using Evvovio.Core.Localization;
using Evvovio.PlugIns;
using SeldaRen.Localization;
using Microsoft.Extensions.Diagnostics.HealthChecks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;

namespace SeldaRen.HealthCheck
{
    /// <summary>
    /// Liefert den Status über die geladenen Plugins.
    /// </summary>
    public class PluginHealthCheck : IHealthCheck
    {
        private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;

        private readonly IPlugInService pluginService;

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="PluginHealthCheck"/>.
        /// </summary>
        public PluginHealthCheck(IPlugInService pluginService)
        {
            this.pluginService = pluginService;
        }

        /// <inheritdoc/>
        public Task<HealthCheckResult> CheckHealthAsync(HealthCheckContext context, CancellationToken cancellationToken = default)
        {
            var data = new Dictionary<string, object> { };

            foreach (var plugin in pluginService.PlugIns)
            {
                var assemblyName = plugin.GetType().Assembly.GetName();
                var values = new Dictionary<string, string>
                {
                    { nameof(IPlugIn.Description), plugin.Description },
                    { "Class", plugin.GetType().Name },
                    { "Assembly", assemblyName.Name ?? string.Empty },
                    { "Version", assemblyName.Version?.ToString() ?? string.Empty },
                };

                // Add throws if two plugins share a Name or if a Name is null, and the check then
                // fails instead of reporting.
                data.Add(plugin.Name, values);
            }

            return Task.FromResult(HealthCheckResult.Healthy(Localizer.Localize("Loaded plugins"), new ReadOnlyDictionary<string, object>(data)));
        }
    }
}
