/*
 * Turns a posted refresh token into the principal for the new tokens. The token service revokes
 * the token and returns the claims it carried, and those claims are filtered and flattened into a
 * ClaimsIdentity. GrantType and HandleFurther override members of GrantTypeDependentAuthHandler. A
 * missing, empty or unrevocable token fails with the same message.
 */
using Evvovio.Authorization.Server.Token;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace Evvovio.Authorization.Server.AuthenticationHandler
{
    /// <summary>
    /// Handles the grant type refresh_token: the refresh token is revoked and the claims it carried
    /// make up the principal of the new tokens.
    /// </summary>
    internal sealed class RefreshRefreshTokenAuth : GrantTypeDependentAuthHandler<RefreshRefreshTokenAuthOptions>
    {
        /// <summary>
        /// Claims of the old token that the new tokens get anew.
        /// </summary>
        private static readonly string[] TokenOnlyClaims = { "exp", "iss", "aud", "nbf", "iat", "noise" };

        private ITokenService tokenService;

        public RefreshRefreshTokenAuth(IOptionsMonitor<RefreshRefreshTokenAuthOptions> options,
                                       ILoggerFactory logger,
                                       UrlEncoder encoder,
                                       ISystemClock clock,
                                       ITokenService tokenService)
                : base(options, logger, encoder, clock)
        {
            this.tokenService = tokenService;
        }

        protected override Func<Task<EvvovioAuthenticateResult>> HandleFurther =>
            async () =>
            {
                // Only the first refresh_token value in the form body counts; an absent or empty
                // one fails before the token service is called.
                if (!Request.Form.TryGetValue("refresh_token", out var refreshToken) || string.IsNullOrEmpty(refreshToken[0]))
                {
                    return EvvovioAuthenticateResult.Fail(Context, "Invalid refresh token");
                }

                // Revocation happens before any principal is built, so claims only come from a
                // token the service accepted and revoked.
                var revocation = await tokenService.RevokeRefreshTokenAsync(refreshToken[0]).ConfigureAwait(false);
                if (!revocation.Success)
                {
                    return EvvovioAuthenticateResult.Fail(Context, "Invalid refresh token");
                }

                // Each claim value becomes claims with the same key: a string[] gives one claim
                // per element, any other value gives its ToString(), and null gives an empty
                // string. Example: role=[a,b], sub=7, exp=99 gives role a, role b and sub "7", and
                // exp is dropped.
                var claims = revocation.Claims
                    .Where(c => !TokenOnlyClaims.Contains(c.Key))
                    .SelectMany(c => (c.Value as string[] ?? new[] { c.Value?.ToString() ?? string.Empty })
                        .Select(value => new System.Security.Claims.Claim(c.Key, value)));

                var principal = new ClaimsPrincipal(new ClaimsIdentity(claims, "RefreshTokenAuth"));
                return EvvovioAuthenticateResult.Success(new AuthenticationTicket(principal, "RefreshTokenAuth"));
            };

        protected override string GrantType => "refresh_token";
    }

    internal sealed class RefreshRefreshTokenAuthOptions : AuthenticationSchemeOptions
    {
    }
}
