/*
 * Wraps an AuthenticateResult so that a failure is also recorded on the request. The private
 * constructor leaves the three factories as the only way to build one. Fail stores the reason
 * under the failure key in HttpContext.Items, which CustomAuthHandler checks before running any
 * handler.
 */
using System;
using System.Diagnostics;
using Evvovio.Core;
using Serilog;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using ILoggerExtensions = Evvovio.Core.Logging.LoggerExtensions;

namespace Evvovio.Authorization.Server.AuthenticationHandler
{
    internal sealed class EvvovioAuthenticateResult
    {
        private static readonly ILogger Log = ILoggerExtensions.ForCurrentClass(Serilog.Log.Logger);

        private EvvovioAuthenticateResult(AuthenticateResult authenticateResult)
        {
            AuthenticateResult = authenticateResult;
        }

        public AuthenticateResult AuthenticateResult { get; init; }

        public static EvvovioAuthenticateResult Success(AuthenticationTicket ticket)
        {
            return new EvvovioAuthenticateResult(AuthenticateResult.Success(ticket));
        }

        public static EvvovioAuthenticateResult NoResult()
        {
            return new EvvovioAuthenticateResult(AuthenticateResult.NoResult());
        }

        public static EvvovioAuthenticateResult Fail(HttpContext context, string reason)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            // Frame 1 is the method that called Fail, so the log names the type the failure came
            // from.
            Log.Debug($"Authentication Failed: {reason} ({new StackTrace().GetFrame(1)?.GetMethod()?.ReflectedType?.Name})");

            // A request can fail only once; a second Fail throws rather than overwriting the first
            // reason.
            if (context.Items.ContainsKey("authentication_failed"))
            {
                throw new InvalidOperationException("Authentication has already failed");
            }

            context.Items.Add("authentication_failed", reason);
            return new EvvovioAuthenticateResult(AuthenticateResult.Fail(reason));
        }
    }
}
