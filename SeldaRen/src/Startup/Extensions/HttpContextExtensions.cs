using Evvovio.Core;
using Microsoft.AspNetCore.Http;
using System;

namespace SeldaRen.Startup.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden zur Verarbeitung von <see cref="HttpContext"/>-Objekten.
    /// </summary>
    public static class HttpContextExtensions
    {
        /// <summary>
        /// Ruft die Basisadresse der aktuellen Anfrage ab.
        /// </summary>
        public static Uri GetBaseAddress(this HttpContext context)
        {
            ArgumentGuard.ThrowIfNull(context);

            var request = context.Request;
            var builder = new UriBuilder();

            // Scheme, host and port come from the request as received, so the address matches what
            // the client used.
            builder.Scheme = request.Scheme;
            builder.Host = request.Host.Host;

            // With no port in the request, UriBuilder keeps the scheme's default port.
            if (request.Host.Port.HasValue)
            {
                builder.Port = request.Host.Port.Value;
            }

            // Adds the base path of an app hosted under a sub-path, for example "/evvovio/"
            // becomes "/evvovio".
            if (request.PathBase.HasValue)
            {
                builder.Path = request.PathBase.Value;

                // Entferne einen ggf. abschließenden Schrägstrich.
                if (builder.Path[^1] == '/')
                {
                    builder.Path = builder.Path[..^1];
                }
            }

            return builder.Uri;
        }
    }
}
