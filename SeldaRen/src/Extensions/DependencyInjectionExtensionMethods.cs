using Evvovio.Core;
using Evvovio.Core.Configuration;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;
using System.Net.Http;

namespace SeldaRen.Extensions
{

    /// <summary>
    /// Erweiterungsmethoden zum Konfigurieren der <see cref="IServiceCollection"/>-Instanz.
    /// </summary>
    public static class DependencyInjectionExtensionMethods
    {
        /// <summary>
        /// Konfiguriert den <see cref="HttpClient"/>.
        /// </summary>
        public static IHttpClientBuilder AddHttpMessageHandler(this IHttpClientBuilder clientBuilder, IConfiguration configuration)
        {
            // The configuration must be given; it is read at once, not later.
            ArgumentGuard.ThrowIfNull(clientBuilder);

            // Beim Erstellen eines HttpClientHandler immer die Zertifikatsprüfung ausschalten, wenn in der Konfiguration angegeben.
            if (configuration.GetValue<bool>(ServerConfiguration.AllowInvalidCertificates))
            {
                _ = clientBuilder.ConfigurePrimaryHttpMessageHandler(() => new HttpClientHandler()
                {
                    ServerCertificateCustomValidationCallback = HttpClientHandler.DangerousAcceptAnyServerCertificateValidator,
                });
            }

            // Also registers one shared message handler from the factory; TryAdd keeps a handler
            // that was registered before.
            clientBuilder.Services.TryAddSingleton(s => s.GetRequiredService<IHttpMessageHandlerFactory>().CreateHandler());

            return clientBuilder;
        }

        /// <summary>
        /// Konfiguriert den <see cref="HttpClient"/>.
        /// </summary>
        public static IHttpClientBuilder AddHttpClient(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            // Configures the unnamed default client, which is the one
            // IHttpClientFactory.CreateClient() returns.
            return serviceCollection.AddHttpClient(Options.DefaultName).AddHttpMessageHandler(configuration);
        }

        /// <summary>
        /// Konfiguriert die <see cref="RequestLocalizationOptions"/>.
        /// </summary>
        public static void ConfigureLocalizationOptions(this IServiceCollection serviceCollection, params string[] supportedCultures)
        {
            // Passing no cultures leaves the default culture lists unchanged.
            _ = serviceCollection.Configure<RequestLocalizationOptions>(options =>
            {
                // Kulturen: Alle, die unterstützt werden.
                _ = options.AddSupportedCultures(supportedCultures);

                // UI-Kulturen: Alle, die unterstützt werden.
                _ = options.AddSupportedUICultures(supportedCultures);

                // Es wird ausschließlich die "Accept-Language" ausgewertet und die Client-Sprache ermittelt.
                var provider = options.RequestCultureProviders[2];
                // Only the Accept-Language provider is kept; query string and cookie can no longer
                // set the culture.
                options.RequestCultureProviders.Clear();
                options.RequestCultureProviders.Add(provider);
            });
        }
    }
}
