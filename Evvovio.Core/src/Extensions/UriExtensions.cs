using System;
using System.Linq;

namespace Evvovio.Core.Extensions
{
    /// <summary>
    /// Provides extension methods for <see cref="Uri"/>.
    /// </summary>
    public static class UriExtensions
    {
        /// <summary>
        /// Appends the path to the base URI.
        /// </summary>
        /// <param name="baseUri">The base URI.</param>
        /// <param name="pathParts">The path part to append.</param>
        /// <returns></returns>
        public static Uri AppendPath(this Uri baseUri, params string[] pathParts)
        {
            ArgumentGuard.ThrowIfNull(baseUri, nameof(baseUri));

            // Slashes at both ends of each part are trimmed and blank parts are dropped. For
            // example, "/a/", "", "b" becomes "a/b".
            var strPathParts = string
                .Join('/', pathParts
                    .Select(x => x.Trim('/'))
                    .Where(x => !string.IsNullOrWhiteSpace(x)));

            if (string.IsNullOrWhiteSpace(strPathParts))
            {
                return baseUri;
            }

            var baseString = baseUri.ToString();
            // A slash is added if missing, so the last base segment is kept instead of being
            // replaced, as relative Uri resolution would do.
            if (baseString[^1] != '/')
            {
                baseString += "/";
            }

            return new Uri(baseString + strPathParts);
        }
    }
}
