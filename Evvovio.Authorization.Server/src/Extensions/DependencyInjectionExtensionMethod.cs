using System.Reflection;
using System.Security.Claims;
using Evvovio.Authorization.Server.AuthorizationHandler;
using Evvovio.Authorization.Server.AuthenticationHandler;
using Evvovio.Authorization.Server.Configuration;
using Evvovio.Authorization.Server.Token;
using Evvovio.Core;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Evvovio.Authorization.Server.Extensions;

public static class DependencyInjectionExtensionMethod
{
    private static readonly Core.Localization.ILocalizationService Localizer =
        Authorization.Server.Localizer.Instance;

    /// <summary>
    /// Used by the token endpoint. Every listed scheme is authenticated and the results are merged
    /// into one principal, so the handlers together decide the claims and Items the controller
    /// reads.
    /// </summary>
    private static readonly AuthorizationPolicy
        TokenPolicy =
            new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddAuthenticationSchemes("ClientSecretAndId",
                    "ValidGrantType",
                    "MandatoryClientClaims",
                    "UsernamePasswordAuth",
                    "RefreshTokenAuth",
                    "WindowsAuth")
                .Build();

    /// <summary>
    /// The default policy: a bearer JWT plus the user-only and claims requirements.
    /// </summary>
    private static readonly AuthorizationPolicy
        OnlyUserPolicy = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddAuthenticationSchemes(JwtBearerDefaults.AuthenticationScheme)
                .AddRequirements(new OnlyUserRequirement())
                .AddRequirements(new ClaimsRequirement())
                .Build();

    /// <summary>
    /// Cookie-authenticated web pages.
    /// </summary>
    private static readonly AuthorizationPolicy
        WebApp = new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddAuthenticationSchemes(CookieAuthenticationDefaults.AuthenticationScheme)
                .Build();

    /// <summary>
    /// Adds a token endpoint that supports client_credentials, refresh_tokens and password grant types.
    /// </summary>
    /// <param name="serviceCollection">The service collection.</param>
    /// <param name="clientIds">The client IDs.</param>
    /// <param name="clientSecret">The client secret in clear text. No hashed secret is accepted.</param>
    /// <param name="userValidator">The type of the implementation of /<see cref="IUserValidator"/>.</param>
    /// <param name="tokenServiceRetriever">A function that retrieves a service instance for the token service.</param>
    /// <exception cref="InvalidOperationException">Thrown when the given type of the user validator isn't assignable from IUserValidator.</exception>
    public static void AddTokenEndpoint(
        this IServiceCollection serviceCollection,
        IEnumerable<string> clientIds,
        string clientSecret,
        Type userValidator,
        Func<IServiceProvider, ITokenService> tokenServiceRetriever
    )
    {
        ArgumentGuard.ThrowIfNull(userValidator);
        if (!userValidator.IsAssignableTo(typeof(IUserValidator)))
        {
            throw new InvalidOperationException(
                Localizer.Localize("Given uservalidator is of wrong type"));
        }

        // Registered under its concrete type only, not as IUserValidator.
        serviceCollection.TryAddSingleton(userValidator);

        serviceCollection.TryAddSingleton(sp => tokenServiceRetriever.Invoke(sp));

        AddServicesForTokenEndpointInternal(serviceCollection, clientIds, clientSecret);
    }

    /// <summary>
    /// Adds a token endpoint that supports client_credentials, refresh_tokens and password grant types.
    /// </summary>
    /// <param name="serviceCollection">The service collection.</param>
    /// <param name="clientIds">The client IDs.</param>
    /// <param name="clientSecret">The client secret in clear text. No hashed secret is accepted.</param>
    /// <param name="userValidator">The type of the implementation of /<see cref="IUserValidator"/>.</param>
    /// <param name="jwtIssuer">The issuer name of the JWT.</param>
    /// <exception cref="InvalidOperationException">Thrown when the given type of the user validator isn't assignable from IUserValidator.</exception>
    public static void AddTokenEndpointInMemory(
        this IServiceCollection serviceCollection,
        IEnumerable<string> clientIds,
        string clientSecret,
        Type userValidator,
        string jwtIssuer
    )
    {
        ArgumentGuard.ThrowIfNull(userValidator);
        if (!userValidator.IsAssignableTo(typeof(IUserValidator)))
        {
            throw new InvalidOperationException(
                Localizer.Localize("Given uservalidator is of wrong type"));
        }

        var keyService = new Authorization.Server.Token.DefaultJwtKeyService(jwtIssuer);

        // TryAdd keeps any earlier IJwtKeyService. The token service below is still built with
        // this instance, so the two could hold different keys.
        serviceCollection.TryAddSingleton<IJwtKeyService>(_ => keyService);

        // This uses AddSingleton, not TryAdd, so a later registration replaces any earlier
        // ITokenService when resolving a single service.
        serviceCollection.AddSingleton<ITokenService>(sp => new Authorization.Server.Token.InMemoryTokenService(keyService));

        AddServicesForTokenEndpointInternal(serviceCollection, clientIds, clientSecret);
    }

    /// <summary>
    /// Adds a token endpoint and the services that come with it.
    /// </summary>
    /// <param name="serviceCollection">The service collection.</param>
    /// <param name="clientIds">The client IDs.</param>
    /// <param name="clientSecret">The client secret in clear text. No hashed secret is accepted.</param>
    private static void AddServicesForTokenEndpointInternal(
        this IServiceCollection serviceCollection,
        IEnumerable<string> clientIds,
        string clientSecret
    )
    {
        serviceCollection.AddMvc().AddApplicationPart(Assembly.GetExecutingAssembly());

        serviceCollection.TryAddSingleton<IHttpContextAccessor, HttpContextAccessor>();

        serviceCollection.TryAddTransient<Claim.IClientClaimGenerators, Claim.ClientClaimGenerators>();
        serviceCollection.TryAddTransient<Claim.IRequiredClaims, Claim.RequiredClaims>();
        serviceCollection.TryAddSingleton<Claim.IServerClaimGenerators, Claim.ServerClaimGenerators>();

        // Cookies are the default scheme. Bearer and Negotiate are added with default options;
        // bearer options come from ConfigurationOfJwtBearerOptions.
        serviceCollection.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
            .AddCookie()
            .AddJwtBearer()
            .AddNegotiate()
            .AddScheme<ClientAuthOptions, ClientAuth>(
                "ClientSecretAndId", options =>
                    {
                        // Every client ID shares this one clear-text secret.
                        options.ClientId = clientIds;
                        options.ClientSecret = clientSecret;
                    })
            .AddScheme<ClientClaimAuthOptions, ClientClaimAuth>("MandatoryClientClaims", _ => { })
            .AddScheme<GrantTypeHandlerOptions, GrantTypeHandler>("ValidGrantType", _ => { })
            .AddScheme<WindowsAuthOptions, WindowsAuth>("WindowsAuth", _ => { })
            .AddScheme<PasswordAuthOptions, PasswordAuth>("UsernamePasswordAuth", _ => { })
            .AddScheme<PasswordAuthOptions, PasswordAuth>("UsernamePasswordAuth2", _ => { })
            .AddScheme<RefreshRefreshTokenAuthOptions, RefreshRefreshTokenAuth>("RefreshTokenAuth", _ => { });

        // The bearer options are supplied through DI rather than inline, so they can depend on
        // registered services.
        serviceCollection.ConfigureOptions<ConfigurationOfJwtBearerOptions>();

        serviceCollection.AddAuthorization(options =>
        {
            // Endpoints with a bare Authorize attribute require a user bearer token.
            options.DefaultPolicy = OnlyUserPolicy;
            options.AddPolicy("AllowUser", OnlyUserPolicy);
            options.AddPolicy("AllowUserAndClient", TokenPolicy);
            options.AddPolicy("WebApp", WebApp);
        });

        // Registered as a singleton, while the claims handler is transient and resolved again each
        // time.
        serviceCollection.AddSingleton<IAuthorizationHandler, OnlyUserAuthorizationHandler>();
        serviceCollection.AddTransient<IAuthorizationHandler, ClaimsAuthorizationHandler>();
    }
}
