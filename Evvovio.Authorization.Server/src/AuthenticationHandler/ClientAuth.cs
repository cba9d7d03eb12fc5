/*
 * Authenticates the calling client by a client id and a shared secret. It reads them first from a
 * Basic credentials header and otherwise from the client_id and client_secret form fields. The id
 * must be one of the configured ClientId entries, and the secret must equal the single configured
 * ClientSecret. On a match the id is stored in the request's Items for later handlers. A mismatch,
 * or no credentials in either place, fails the request through EvvovioAuthenticateResult.Fail.
 * After valid credentials, the token endpoint gets NoResult so other handlers decide, and any
 * other path gets a success ticket with no claims.
 */
using Evvovio.Authorization.Server.Extensions;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Serilog;
using ILoggerExtensions = Evvovio.Core.Logging.LoggerExtensions;

namespace Evvovio.Authorization.Server.AuthenticationHandler
{
    internal sealed class ClientAuth : CustomAuthHandler<ClientAuthOptions>
    {
        private static readonly Serilog.ILogger Log = ILoggerExtensions.ForCurrentClass(Serilog.Log.Logger);

        public ClientAuth(IOptionsMonitor<ClientAuthOptions> options,
                          ILoggerFactory logger,
                          UrlEncoder encoder,
                          ISystemClock clock) : base(options, logger, encoder, clock)
        {
        }

        protected override Func<Task<EvvovioAuthenticateResult>> Handle =>
            () => Task.Run(() =>
            {
                Log.Debug("Server accepts requests from " + string.Join(";", Options.ClientId));

                // The header route takes precedence: when a Basic header yields an id and secret,
                // the form is never read, even if it also carries client fields.
                if (Context.TryGetClientCredentialsFromAuthorizationFieldInHeader(out var credentials))
                {
                    Log.Debug(credentials.clientId ?? "");
                    // The id check is exact and case-sensitive against every configured id, but
                    // the secret is one value shared by all of them. For example, ids {"a","b"}
                    // with secret "s" accept both "a:s" and "b:s".
                    if (!Options.ClientId.Any(id => id == credentials.clientId)
                        || Options.ClientSecret != credentials.clientSecret)
                    {
                        Log.Warning("Authentication failed");
                        return EvvovioAuthenticateResult.Fail(Context, "Invalid client");
                    }

                    Context.AddClientId(credentials.clientId);
                }
                else if (Request.HasFormContentType)
                {
                    var form = Request.Form;
                    // Both fields must be present; when one is missing, only the form keys are
                    // logged, not their values, before the request fails.
                    if (!form.TryGetValue("client_id", out var clientId) ||
                        !form.TryGetValue("client_secret", out var receivedClientSecret))
                    {
                        Log.Debug("ClientId or ClientSecret is missing.");
                        form.ForEach(entry => { Log.Debug($"Form-Content: {entry.Key}"); });
                        return EvvovioAuthenticateResult.Fail(Context, "Invalid client");
                    }

                    Log.Debug($"Request comes from: {clientId}");

                    // Only the first value of each form field is compared.
                    if (!Options.ClientId.Any(id => id == clientId[0])
                        || Options.ClientSecret != receivedClientSecret[0])
                    {
                        Log.Debug($"Failed for: {clientId} due to invalid credentials.");
                        return EvvovioAuthenticateResult.Fail(Context, "Invalid client");
                    }

                    Context.AddClientId(clientId);
                }
                else
                {
                    Log.Debug("ClientId and ClientSecret are neither in header nor in form.");
                    return EvvovioAuthenticateResult.Fail(Context, "Invalid client");
                }

                // Reached only after valid credentials. The comparison is ordinal and exact, so
                // "/connect/token/" or "/Connect/Token" gets the success ticket rather than
                // NoResult.
                if (Request.Path.HasValue && Request.Path.Value.Equals("/connect/token", StringComparison.Ordinal))
                {
                    return EvvovioAuthenticateResult.NoResult();
                }

                Log.Debug("Successfully authenticated.");
                return EvvovioAuthenticateResult.Success(
                    new AuthenticationTicket(
                        new ClaimsPrincipal(
                            new ClaimsIdentity(
                                Enumerable.Empty<System.Security.Claims.Claim>(), "ClientSecretAndId")), "ClientSecretAndId"));
            });
    }

    internal sealed class ClientAuthOptions : AuthenticationSchemeOptions
    {
        public IEnumerable<string> ClientId { get; set; } = Enumerable.Empty<string>();
        public string ClientSecret { get; set; }
    }
}
