using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.AspNetCore.Authorization;
using SeldaRen.Authorization.Handler;

namespace SeldaRen.Authorization.AuthorizationPolicy
{
    /// <summary>
    /// Die Richtlinien der Anmeldung.
    /// </summary>
    public static class EvvovioPolicy
    {
        /// <summary>
        /// Windows-Anmeldung (Negotiate) eines Benutzers, zu dem es einen EVVOVIO-Benutzer gibt.
        /// </summary>
        public static Microsoft.AspNetCore.Authorization.AuthorizationPolicy OnlyWindowsAuthenticatedPolicy { get; } =
            new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddAuthenticationSchemes(NegotiateDefaults.AuthenticationScheme)
                .AddRequirements(new OnlyWindowsUserRequirement())
                .Build();

        /// <summary>
        /// Ein Client, der sich mit Client-Id und Secret ausweist.
        /// </summary>
        public static Microsoft.AspNetCore.Authorization.AuthorizationPolicy StrongClientPolicy { get; } =
            new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddAuthenticationSchemes("ClientSecretAndId")
                .Build();

        /// <summary>
        /// Ein Client mit einem Token, auch ohne Benutzer (client_credentials).
        /// </summary>
        public static Microsoft.AspNetCore.Authorization.AuthorizationPolicy WeakClientPolicy { get; } =
            new AuthorizationPolicyBuilder()
                .RequireAuthenticatedUser()
                .AddAuthenticationSchemes(Microsoft.AspNetCore.Authentication.JwtBearer.JwtBearerDefaults.AuthenticationScheme)
                .Build();
    }
}
