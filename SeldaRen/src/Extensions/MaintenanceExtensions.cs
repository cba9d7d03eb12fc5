/*
 * This file wires the maintenance mode into the app. The MaintenanceService singleton holds the
 * flag, which is shared with the database interceptor and the recurring tasks. Middleware reads
 * that flag on each request and answers with 503 while it is set. A startup check turns the mode
 * on when the server's assembly version is below the configured minimum. AddMaintenanceService
 * must run before either Use method, because both resolve the service with GetRequiredService.
 */
using System;

using Evvovio.Core.Logging;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using SeldaRen.Localization;
using SeldaRen.Maintenance;
using Serilog;

namespace SeldaRen.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für den Wartungsmodus.
    /// </summary>
    public static class MaintenanceExtensions
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        /// <summary>
        /// Registriert den <see cref="MaintenanceService"/>.
        /// </summary>
        public static void AddMaintenanceService(this IServiceCollection services)
        {
            services.TryAddSingleton<MaintenanceService>();
        }

        /// <summary>
        /// Beantwortet im Wartungsmodus jede Anfrage außer /health mit 503.
        /// </summary>
        public static void UseMaintenanceModeMiddleware(this IApplicationBuilder app)
        {
            // The service is resolved once, when the pipeline is built. The flag itself is read
            // per request, so switching it at runtime takes effect on the next request.
            var maintenanceService = app.ApplicationServices.GetRequiredService<MaintenanceService>();
            app.Use(async (context, next) =>
            {
                // StartsWithSegments matches "/health" and "/health/x" but not "/healthz". This
                // keeps health checks answering during maintenance.
                if (maintenanceService.MaintenanceMode && !context.Request.Path.StartsWithSegments("/health", StringComparison.OrdinalIgnoreCase))
                {
                    context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                    await context.Response.WriteAsync(Localizer.Instance.Localize("Maintenance mode enabled!")).ConfigureAwait(false);
                    // Returning without calling next ends the pipeline at this point.
                    return;
                }

                await next(context).ConfigureAwait(false);
            });
        }

        /// <summary>
        /// Schaltet beim Start den Wartungsmodus ein, wenn die Version des Servers unter der
        /// Mindestversion liegt.
        /// </summary>
        public static void UseStartupMaintenanceMode(this WebApplication app)
        {
            var maintenanceService = app.Services.GetRequiredService<MaintenanceService>();
            var version = MaintenanceService.GetCurrentServerAssemblyVersion();
            // Version.Parse throws if the setting is not a version string. When the setting is
            // missing, its default "0.0" is used, and no assembly version is below that.
            var minimumVersion = maintenanceService.GetMinServerVersion();
            if (version < minimumVersion)
            {
                Log.Warning("Server version {Version} is below the minimum version {MinimumVersion}: maintenance mode enabled.", version, minimumVersion);
                // This only ever turns the mode on, and the setter also stops database writes and
                // recurring tasks.
                maintenanceService.MaintenanceMode = true;
            }
        }
    }
}
