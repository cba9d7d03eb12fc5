/*
 * Handles the password grant: it takes username and password from the form, asks IUserValidator
 * whether they are valid, and builds the principal from the same validator. Each registered server
 * claim generator then receives the service provider, the request and that principal, and its
 * claims go into the per-request token claim list. The principal is returned in a success ticket
 * under UsernamePasswordAuth. A missing username or a rejected user fails the request.
 */
using Evvovio.Authorization.Server.Claim;
using Evvovio.Authorization.Server.Extensions;
using Evvovio.Core.Localization;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using System.Text.Encodings.Web;

namespace Evvovio.Authorization.Server.AuthenticationHandler
{
    internal sealed class PasswordAuth : GrantTypeDependentAuthHandler<PasswordAuthOptions>
    {
        private IUserValidator userValidator;
        private IServiceProvider serviceProvider;
        private IServerClaimGenerators serverClaimGenerators;

        public PasswordAuth(IOptionsMonitor<PasswordAuthOptions> options,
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
            () => Task.Run(() =>
            {
                var form = Request.Form;

                if (!form.TryGetValue("username", out var username))
                {
                    return EvvovioAuthenticateResult.Fail(Context, "Either username or password wrong");
                }

                if (!form.TryGetValue("password", out var password))
                {
                    // A missing password becomes an empty string, so the validator still decides:
                    // a request without a password field is checked against "" rather than being
                    // rejected here.
                    password = string.Empty;
                }

                if (!userValidator.IsUserValid(username[0], password[0]))
                {
                    return EvvovioAuthenticateResult.Fail(Context, "Invalid user");
                }

                var principal = userValidator.GetClaimsPrincipal(username[0], "UsernamePasswordAuth");

                // Generators run in the order the collection yields them, and each sees the same
                // principal. Their claims are appended, so duplicates across generators are kept.
                foreach (var claimGenerator in serverClaimGenerators.ClaimGenerators)
                {
                    var claims = claimGenerator.GenerateClaims(serviceProvider, Context, principal);

                    Context.AddClaimsToIncludeInToken(claims);
                }

                return EvvovioAuthenticateResult.Success(new AuthenticationTicket(
                    principal, "UsernamePasswordAuth"));
            });

        protected override string GrantType => "password";
    }

    internal sealed class PasswordAuthOptions : AuthenticationSchemeOptions
    {
    }
}
