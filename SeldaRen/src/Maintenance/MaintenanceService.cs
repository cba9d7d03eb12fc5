using System;
using System.Reflection;

using Evvovio.Core.Configuration;
using Evvovio.Core.RecurringTasks;
using Microsoft.Extensions.Configuration;
using SeldaRen.Data;

namespace SeldaRen.Maintenance
{
    /// <summary>
    /// Der Wartungsmodus: solange er an ist, beantwortet der Server keine Anfragen außer /health,
    /// wiederkehrende Aufgaben ruhen und Datenbankbefehle werden abgewiesen.
    /// </summary>
    public class MaintenanceService
    {
        private readonly IConfiguration configuration;
        private readonly IRecurringTaskService recurringTaskService;

        /// <summary>
        /// Erzeugt eine neue Instanz von <see cref="MaintenanceService"/>.
        /// </summary>
        public MaintenanceService(IConfiguration configuration, IRecurringTaskService recurringTaskService)
        {
            this.configuration = configuration;
            this.recurringTaskService = recurringTaskService;
        }

        /// <summary>
        /// Gibt an, ob der Wartungsmodus an ist.
        /// </summary>
        public bool MaintenanceMode
        {
            get => MaintenanceDbCommandInterceptor.MaintenanceMode;
            set
            {
                MaintenanceDbCommandInterceptor.MaintenanceMode = value;
                recurringTaskService.MaintenanceMode = value;
            }
        }

        /// <summary>
        /// Die Version dieses Servers.
        /// </summary>
        public static Version GetCurrentServerAssemblyVersion()
            => typeof(MaintenanceService).Assembly.GetName().Version ?? new Version(0, 0);

        /// <summary>
        /// Die Mindestversion des Servers aus den Einstellungen.
        /// </summary>
        public Version GetMinServerVersion()
            => Version.Parse(configuration.GetValue<string>(ServerConfiguration.MaintenanceMinServerVersion));
    }
}
