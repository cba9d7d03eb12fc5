/*
 * Authenticates a windows_auth request by running the Negotiate scheme on the same HTTP context.
 * The account name it yields is mapped to a user through IUserValidator, and that user's principal
 * is built. Each registered server claim generator then produces claims from the principal; these
 * go onto the context for the token rather than into the principal. HandleChallengeAsync forwards
 * a challenge to Negotiate only when the request's grant_type context item is windows_auth.
 */
using Evvovio.Authorization.Server.Claim;
using Evvovio.Authorization.Server.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Negotiate;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Text.Encodings.Web;
using System.Threading.Tasks;

namespace Evvovio.Authorization.Server.AuthenticationHandler
{
    /// <summary>
    /// Handles the grant type windows_auth: the caller authenticates with Negotiate (Kerberos/NTLM)
    /// and its windows account is mapped to a user by the user validator.
    /// </summary>
    internal sealed class WindowsAuth : GrantTypeDependentAuthHandler<WindowsAuthOptions>
    {
        private IUserValidator userValidator;
        private IServiceProvider serviceProvider;
        private IServerClaimGenerators serverClaimGenerators;

        public WindowsAuth(IOptionsMonitor<WindowsAuthOptions> options,
                           ILoggerFactory logger,
                           UrlEncoder encoder,
                           ISystemClock clock,
                           IUserValidator userValidator,
                           IServiceProvider serviceProvider,
                           IServerClaimGenerators serverClaimGenerators)
                : base(options, logger, encoder, clock)
        {
            this.userValidator = userValidator;
            this.serviceProvider = serviceProvider;
            this.serverClaimGenerators = serverClaimGenerators;
        }

        protected override Func<Task<EvvovioAuthenticateResult>> HandleFurther =>
            async () =>
            {
                // Needs the Negotiate scheme to be registered; a failed result, or a principal
                // without an identity name, leaves account null and ends in failure.
                var windowsResult = await Context.AuthenticateAsync(NegotiateDefaults.AuthenticationScheme).ConfigureAwait(false);
                var account = windowsResult.Succeeded ? windowsResult.Principal?.Identity?.Name : null;
                if (string.IsNullOrEmpty(account))
                {
                    return EvvovioAuthenticateResult.Fail(Context, "Windows authentication failed");
                }

                // A Windows account that authenticated but has no mapped user fails with its own
                // message, distinct from a failed Negotiate step.
                var user = userValidator.GetUserForWindowsAccount(account);
                if (string.IsNullOrEmpty(user))
                {
                    return EvvovioAuthenticateResult.Fail(Context, "Invalid user");
                }

                var principal = userValidator.GetClaimsPrincipal(user, "WindowsAuth");

                // Generators receive the service provider held by this handler, the current
                // context and the new principal, in the order the collection enumerates them.
                foreach (var claimGenerator in serverClaimGenerators.ClaimGenerators)
                {
                    Context.AddClaimsToIncludeInToken(claimGenerator.GenerateClaims(serviceProvider, Context, principal));
                }

                return EvvovioAuthenticateResult.Success(new AuthenticationTicket(principal, "WindowsAuth"));
            };

        /// <summary>
        /// The Negotiate handshake starts with its challenge.
        /// </summary>
        protected override Task HandleChallengeAsync(AuthenticationProperties properties)
        {
            // For any other grant type the override writes nothing to the response, so only
            // windows_auth requests get the Negotiate challenge.
            return Context.Items.TryGetValue("grant_type", out var grantType) && (string)grantType == GrantType
                ? Context.ChallengeAsync(NegotiateDefaults.AuthenticationScheme)
                : Task.CompletedTask;
        }

        protected override string GrantType => "windows_auth";
    }

    internal sealed class WindowsAuthOptions : AuthenticationSchemeOptions
    {
    }
}
