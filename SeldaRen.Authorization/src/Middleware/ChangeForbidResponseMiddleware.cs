/*
 * Replaces the framework's response for forbidden requests. When authorization fails and nothing
 * has been sent yet, the failure messages are joined with "|" and written as a JSON string with
 * status 403. Every other result is handed to the stock AuthorizationMiddlewareResultHandler.
 */
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Authorization.Policy;
using Microsoft.AspNetCore.Http;

using Serilog;

using Evvovio.Core;
using Evvovio.Core.Logging;

namespace SeldaRen.Authorization.Middleware
{
    public class ChangeForbidResponseMiddleware : IAuthorizationMiddlewareResultHandler
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        // Wir brauchen eine Instanz unserer Handler-Instanz für den Aufruf
        private readonly AuthorizationMiddlewareResultHandler defaultHandler = new AuthorizationMiddlewareResultHandler();

        public async Task HandleAsync(
            RequestDelegate next,
            HttpContext context,
            AuthorizationPolicy policy,
            PolicyAuthorizationResult authorizeResult)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));
            ArgumentGuard.ThrowIfNull(authorizeResult, nameof(authorizeResult));

            // Once the response has started, the status and headers can no longer be set, so the
            // default handler takes over. Example: reasons "A" and "B" become the JSON string
            // "A|B".
            if (authorizeResult.Forbidden && !context.Response.HasStarted)
            {
                // Einzelne Failures werden mit | getrennt
                Log.Debug("Change forbid response of server");
                var responseString = string.Join("|", authorizeResult.AuthorizationFailure.FailureReasons.Select(failure => failure.Message));
                context.Response.StatusCode = StatusCodes.Status403Forbidden;
                await context.Response.WriteAsJsonAsync(responseString).ConfigureAwait(false);
                // Returning here skips the default handler, which would otherwise write its own
                // forbid response.
                return;
            }

            // Fallback to the default
            await this.defaultHandler.HandleAsync(next, context, policy, authorizeResult).ConfigureAwait(false);
        }
    }
}
