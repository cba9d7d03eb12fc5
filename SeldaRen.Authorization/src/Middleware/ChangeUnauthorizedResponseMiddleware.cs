/*
 * Middleware that runs the rest of the pipeline first. Then, for a 401 response whose body has not
 * started, it writes a JSON string explaining the failure.
 */
using System.Net;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Http;

using Serilog;

using Evvovio.Core;
using Evvovio.Core.Logging;

namespace SeldaRen.Authorization.Middleware
{
    public class ChangeUnauthorizedResponseMiddleware
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();
        private readonly RequestDelegate next;

        public ChangeUnauthorizedResponseMiddleware(RequestDelegate next)
        {
            this.next = next;
        }

        public async Task InvokeAsync(HttpContext context)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            // The final status code is only known after the downstream pipeline has run, so the
            // check must follow this call.
            await next(context).ConfigureAwait(false);

            if (context.Response.StatusCode != (int)HttpStatusCode.Unauthorized)
            {
                return;
            }

            if (context.Response.StatusCode == (int)HttpStatusCode.Unauthorized && !context.Response.HasStarted)
            {
                Log.Debug("Change unauthorized response of server");

                string? msg = null;
                // An upstream component may leave a message under "authentication_failed" in
                // HttpContext.Items. A value that is not a string is ignored, and the generic text
                // is written instead.
                if (context.Items.TryGetValue("authentication_failed", out var message))
                {
                    if (message is string text)
                    {
                        msg = text;
                    }
                }

                await context.Response.WriteAsJsonAsync(msg ?? "Authentication failed").ConfigureAwait(false);
            }
        }
    }
}
