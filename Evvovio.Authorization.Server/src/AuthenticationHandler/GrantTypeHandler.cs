/*
 * Reads grant_type from the form, accepts only the four names listed below, and stores the
 * accepted one in Items through RegisterIncomingGrantType for the grant-dependent handlers. For
 * refresh_token, password and windows_auth it returns NoResult so those handlers decide. Only
 * client_credentials ends here, with a success ticket carrying no claims. A missing or unlisted
 * grant type fails the request.
 */
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Serilog;
using ILoggerExtensions = Evvovio.Core.Logging.LoggerExtensions;

namespace Evvovio.Authorization.Server.AuthenticationHandler
{
    internal sealed class GrantTypeHandler : CustomAuthHandler<GrantTypeHandlerOptions>
    {
        private static readonly Serilog.ILogger Log = ILoggerExtensions.ForCurrentClass(Serilog.Log.Logger);

        public GrantTypeHandler(IOptionsMonitor<GrantTypeHandlerOptions> options,
                                ILoggerFactory logger,
                                UrlEncoder encoder,
                                ISystemClock clock) : base(options, logger, encoder, clock)
        {
        }

        protected override Func<Task<EvvovioAuthenticateResult>> Handle =>
            () => Task.Run(() =>
            {
                if (!Request.Form.TryGetValue("grant_type", out var grantType))
                {
                    Log.Warning("Authentication failed, due to missing grant type");
                    return EvvovioAuthenticateResult.Fail(Context, "Unsupported grant type");
                }

                // Check for supported grant type
                var grantTypeAsString = grantType[0];
                // Only the first grant_type value is checked, and only that value is registered.
                if (!grantTypeAsString.IsIn("refresh_token", "client_credentials", "password", "windows_auth"))
                {
                    Log.Warning("Authentication failed, due to unsupported grant type");
                    return EvvovioAuthenticateResult.Fail(Context, "Unsupported grant type");
                }

                // Add data to context 
                RegisterIncomingGrantType(grantTypeAsString);

                // Registration happens before this split, so every accepted grant type,
                // client_credentials included, is visible in Items to later handlers.
                if (grantTypeAsString == "refresh_token" ||
                    grantTypeAsString == "password" ||
                    grantTypeAsString == "windows_auth")
                {
                    return EvvovioAuthenticateResult.NoResult();
                }

                Log.Debug("Successfully authenticated.");
                // The ticket uses "ValidGrantType" as both the identity's authentication type and
                // the scheme name, and it carries no claims.
                return EvvovioAuthenticateResult.Success(
                    new AuthenticationTicket(
                        new ClaimsPrincipal(
                            new ClaimsIdentity(Array.Empty<System.Security.Claims.Claim>(), "ValidGrantType")), "ValidGrantType"));
            });
    }

    internal sealed class GrantTypeHandlerOptions : AuthenticationSchemeOptions
    {
    }
}
