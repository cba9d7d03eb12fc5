using Evvovio.Core;
using Evvovio.Core.RecurringTasks;
using Evvovio.Data;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using System.Net.Http;

namespace Evvovio.Security.Legacy
{
    /// <summary>
    /// Server registration replaces any earlier providers; client registration uses TryAdd, so a
    /// provider already registered is kept.
    /// </summary>
    public static class DependencyInjectionExtensions
    {
        /// <summary>
        /// Legt die grundlegenden Dienste für den Sicherheitsserver und Resolvers an.
        /// </summary>
        /// <param name="services">Die <see cref="IServiceCollection"/>.</param>
        public static void AddEvvovioSecurityServer(this IServiceCollection services)
        {
            // Resolvers
            services.AddEvvovioSecurityResolver();

            // Security
            services.AddSingleton<IRightsProvider, EvvovioRightsProvider>();
            services.AddSingleton<ISecurityServerService, SecurityServerService>();
            services.AddSingleton<ISecurityExpressionModifier, SecurityExpressionModifier>();
        }

        /// <summary>
        /// Legt nur die benötigten Resolverdienste für die Verwendung der
        /// Evvovio-Security im Client an.
        /// </summary>
        /// <param name="services">Die <see cref="IServiceCollection"/>.</param>

        public static void AddEvvovioSecurityClient(this IServiceCollection services)
        {
            // Resolvers
            services.AddEvvovioSecurityResolver();

            // The client asks the server for rights over the registered HttpClient, with Guid as
            // the id type.
            services.TryAddSingleton<IRightsProvider>(sp => new HttpClientRightsProvider(sp.GetRequiredService<HttpClient>(), typeof(Guid)));
            services.TryAddSingleton<ISecurityClientService, SecurityClientService>();
        }

        /// <summary>
        /// Richtet die Benutzung des RightsProviders im <see cref="IServiceProvider"/> ein und ruft optional<br/>
        /// die übergebene Konfiguration auf.
        /// </summary>
        /// <param name="serviceProvider">Die <see cref="IServiceProvider"/>.</param>
        /// <param name="configureRightsProvider">Optionale Konfiguration des <seealso cref="EvvovioRightsProvider"/>.</param>
        public static void UseRightsProvider(this IServiceProvider serviceProvider, Action<EvvovioRightsProvider>? configureRightsProvider = null)
        {
            ArgumentGuard.ThrowIfNull(serviceProvider);

            // The configuration runs only when the registered provider is the database-backed
            // EvvovioRightsProvider; a client HTTP provider is left unchanged and nothing is
            // thrown.
            if (serviceProvider.GetService<IRightsProvider>() is EvvovioRightsProvider rightsProvider &&
                configureRightsProvider != null)
            {
                configureRightsProvider(rightsProvider);
            }
        }

        /// <summary>
        /// Richtet das regelmäßige Invalidieren der Security im <see cref="IServiceProvider"/> ein.
        /// </summary>
        /// <param name="serviceProvider">Die <see cref="IServiceProvider"/>.</param>
        /// <param name="interval">Das Invalidierungsintervall.</param>
        public static void UseSecurityInvalidation(this IServiceProvider serviceProvider, TimeSpan interval)
        {
            var rightsProvider = serviceProvider.GetRequiredService<IRightsProvider>();
            var recurringTaskService = serviceProvider.GetRequiredService<IRecurringTaskService>();

            var recurrence = new IntervalRecurrence(interval);
            // The task drops cached rights on every interval, so changed entries show up at the
            // latest one interval later.
            var recurringTask = new RecurringTask(() => rightsProvider.Invalidate(), recurrence)
            {
                Tag = "SecurityRightsInvalidation"
            };
            recurringTaskService.AddTask(recurringTask);
        }

        private static void AddEvvovioSecurityResolver(this IServiceCollection services)
        {
            // Resolvers
            services.TryAddSingleton<EvvovioSecurityResolver>();
            // Both interfaces resolve to the one singleton instance, not to two separate
            // resolvers.
            services.TryAddSingleton<IOrganizationalUnitResolver>(sp => sp.GetRequiredService<EvvovioSecurityResolver>());
            services.TryAddSingleton<ITypeResolver>(sp => sp.GetRequiredService<EvvovioSecurityResolver>());
        }
    }
}
