/*
 * Registers token-based authentication and policy-based authorization on the service collection,
 * using values read from configuration. It adds the controller assembly that contains
 * LoginController, a user validator, singleton key and token services, and a token endpoint bound
 * to the configured client IDs and secret. Token lifetimes are read from configuration and written
 * into static TokenProperty fields, so they apply to the whole process rather than to this
 * container. Finally it registers three named policies and a handler for Windows-only access.
 */
using Evvovio.Authorization.Server;
using Evvovio.Authorization.Server.Extensions;
using Evvovio.Authorization.Server.Token;
using Evvovio.BusinessModel;
using Evvovio.Core.Configuration;
using SeldaRen.Authorization;
using SeldaRen.Authorization.AuthorizationPolicy;
using SeldaRen.Authorization.Handler;
using SeldaRen.Authorization.Services;
using Microsoft.AspNetCore.Authorization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using System;
using DependencyInjectionExtensionMethod = Evvovio.Authorization.Server.Extensions.DependencyInjectionExtensionMethod;
using TokenProperty = Evvovio.Authorization.Constants.TokenProperty;

namespace SeldaRen.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden zum Konfigurieren der Authentifizierungskomponente.
    /// </summary>
    public static class AuthenticationServiceCollectionExtensions
    {
        /// <summary>
        /// Fügt den Server ein Authorization-Server zum Ausstellen von Tokens hinzu.
        /// </summary>
        public static void AddEvvovioAuthentication(this IServiceCollection serviceCollection, IConfiguration configuration)
        {
            // Hinzufügen des Tokenservers, der die Authentifizierung am Server ermöglicht.
            serviceCollection.AddMvc().AddApplicationPart(typeof(LoginController).Assembly);
            // TryAdd keeps any IUserValidator registered earlier, so UserValidator is used only
            // when nothing else was registered first.
            serviceCollection.TryAddSingleton<IUserValidator, UserValidator>();

            var clientIds = configuration.GetSubSection(ServerConfiguration.ClientId).Get<string[]>();
            var clientSecret = configuration.GetValue<string>(ServerConfiguration.ClientSecret);
            var jwtIssuer = configuration.GetValue<string>(ServerConfiguration.JwtIssuer);
            // The factory runs on first resolve, so ITabellenContext must be registered by then;
            // the issuer value is captured now, at registration time.
            _ = serviceCollection.AddSingleton<IJwtKeyService>(sp => new PersistentJwtKeyService(jwtIssuer, sp.GetRequiredService<ITabellenContext>()));
            _ = serviceCollection.AddSingleton<ITokenService, PersistentTokenService>();
            // The endpoint resolves ITokenService from the container, so it uses the singleton
            // PersistentTokenService registered on the previous line.
            serviceCollection.AddTokenEndpoint(clientIds, clientSecret, typeof(UserValidator), sp => sp.GetRequiredService<ITokenService>());

            // A configured value of 15 gives a 15-minute lifetime; a missing key reads as 0 and
            // yields a zero lifetime.
            var accessTokenLifeTime = TimeSpan.FromMinutes(configuration.GetValue<int>(ServerConfiguration.AuthenticationAccessTokenLifetimeInMinutes));
            var refreshTokenLifeTime = TimeSpan.FromHours(configuration.GetValue<int>(ServerConfiguration.AuthenticationRefreshTokenLifetimeInHours));

            // These are static assignments shared by the whole process; a later call to this
            // method overwrites them.
            TokenProperty.AccessTokenLifeTime = accessTokenLifeTime;
            TokenProperty.RefreshTokenLifeTime = refreshTokenLifeTime;

            _ = serviceCollection.AddAuthorization(options =>
            {
                // Policy names are plain string keys, and authorization attributes must use
                // exactly these spellings.
                options.AddPolicy("AllowWindowsUser", EvvovioPolicy.OnlyWindowsAuthenticatedPolicy);
                options.AddPolicy("AllowStrongClient", EvvovioPolicy.StrongClientPolicy);
                options.AddPolicy("AllowWeakClient", EvvovioPolicy.WeakClientPolicy);
            });

            _ = serviceCollection.AddSingleton<IAuthorizationHandler, OnlyWindowsUserAuthorizationHandler>();
        }
    }
}
