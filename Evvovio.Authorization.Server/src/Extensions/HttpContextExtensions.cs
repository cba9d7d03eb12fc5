/*
 * Keeps per-request state for the authentication handlers in HttpContext.Items under three keys:
 * the client id, a string dictionary of extra response fields, and a list of claims to put into
 * the token. Each Add method creates its entry on first use, and later calls reuse the same
 * object, so handlers in one request build on each other's data. The Get methods read the entries
 * back and throw when one holds an unexpected type. The class also parses client credentials from
 * a Basic header.
 */
using Evvovio.Core.Localization;
using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Http;

namespace Evvovio.Authorization.Server.Extensions
{
    internal static class HttpContextExtensions
    {
        private static readonly ILocalizationService Localizer = Evvovio.Authorization.Server.Localizer.Instance;
        private const string CustomResponseField = "--CustomResponseField--";
        private const string CustomTokenField = "--CustomTokenField--";
        private const string ClientId = "client_id";

        public static bool TryGetClientCredentialsFromAuthorizationFieldInHeader(this HttpContext context,
                                                                                out (string clientId, string clientSecret) result)
        {
            string base64Credentials = context.Request.Headers.Authorization;

            // The Authorization header is used only when it starts with "Basic " (case-sensitive).
            // Otherwise the clientData header is tried under the same prefix rule.
            if (string.IsNullOrEmpty(base64Credentials) || !base64Credentials.StartsWith("Basic ", StringComparison.Ordinal))
            {
                base64Credentials = context.Request.Headers["clientData"];
            }

            if (!string.IsNullOrEmpty(base64Credentials) && base64Credentials.StartsWith("Basic ", StringComparison.Ordinal))
            {
                var base64 = base64Credentials.Substring("Basic ".Length).Trim();
                // Invalid base64 makes Convert.FromBase64String throw a FormatException instead of
                // returning false.
                var credentialString = Encoding.UTF8.GetString(Convert.FromBase64String(base64));
                // Splitting at the first colon only lets the secret contain colons: "app:s:x"
                // gives id "app" and secret "s:x". A decoded "app" with no colon gives one part
                // and returns false.
                var credentials = credentialString.Split(':', 2);
                if (credentials.Length < 2)
                {
                    result = (string.Empty, string.Empty);
                    return false;
                }
                var clientId = credentials[0];
                var clientSecret = credentials[1];
                result = (clientId, clientSecret);
                return true;
            }

            result = (string.Empty, string.Empty);
            return false;
        }

        /// <summary>
        /// Allowed once per request; a second call throws, so only one client id is ever kept.
        /// </summary>
        public static HttpContext AddClientId(this HttpContext context, string clientId)
        {
            if (context.Items.ContainsKey(ClientId))
            {
                throw new InvalidOperationException(Localizer.Localize("The field {0} is already present", ClientId));
            }

            context.Items.Add(ClientId, clientId);
            return context;
        }

        /// <summary>
        /// Throws when no id was stored or the stored id is null, so it only works after
        /// AddClientId ran in this request.
        /// </summary>
        public static string GetClientId(this HttpContext context)
        {
            if (!context.Items.TryGetValue(ClientId, out var clientId) || clientId is null)
            {
                throw new InvalidOperationException(Localizer.Localize("The field {0} does not exist", ClientId));
            }

            return (string)clientId;
        }

        /// <summary>
        /// Adds one field to the shared response dictionary. Adding the same field twice, e.g. "a"
        /// and then "a" again, throws from Dictionary.Add.
        /// </summary>
        public static HttpContext AddDataToIncludeInResponse(this HttpContext context, string field, string value)
        {
            IDictionary<string, string> responseFields = new Dictionary<string, string>();

            if (context.Items.TryGetValue(CustomResponseField, out var storedValue))
            {
                if (storedValue is null)
                {
                    throw new InvalidOperationException(Localizer.Localize("The field {0} was altered", CustomResponseField));
                }
                // Any IDictionary<string,string> stored under this key is accepted and added to.
                responseFields = storedValue as IDictionary<string, string>;
                if (responseFields is null)
                {
                    throw new InvalidOperationException(Localizer.Localize("The field {0} has to be of type {1}, instead {2}",
                        CustomResponseField, typeof(Dictionary<string, string>).FullName, storedValue.GetType().FullName));
                }
            }
            else
            {
                responseFields = new Dictionary<string, string>();
                context.Items.Add(CustomResponseField, responseFields);
            }

            responseFields.Add(field, value);
            return context;
        }

        /// <summary>
        /// When nothing was added, a new empty dictionary is returned but not stored in Items, so
        /// anything written to it is not seen by later readers.
        /// </summary>
        public static IDictionary<string, string> GetResponseDataFromHttpContext(this HttpContext context)
        {
            if (!context.Items.TryGetValue(CustomResponseField, out var value))
            {
                return new Dictionary<string, string>();
            }

            var result = value as IDictionary<string, string>;

            if (result is null)
            {
                throw new InvalidOperationException(Localizer.Localize("The field {0} has to be of type {1}.",
                    CustomResponseField, typeof(IDictionary<string, string>).FullName));
            }

            return result;
        }

        /// <summary>
        /// The list keeps order and duplicates; both add methods share it through GetClaimsList.
        /// </summary>
        public static HttpContext AddClaimToIncludeInToken(this HttpContext context, string type, string value)
        {
            context.GetClaimsList().Add(new System.Security.Claims.Claim(type, value));
            return context;
        }

        public static HttpContext AddClaimsToIncludeInToken(this HttpContext context, IEnumerable<System.Security.Claims.Claim> claims)
        {
            context.GetClaimsList().AddRange(claims);
            return context;
        }

        /// <summary>
        /// As with the response getter, when no claim was added an empty list is returned without
        /// being stored.
        /// </summary>
        public static List<System.Security.Claims.Claim> GetClaimsFromHttpContext(this HttpContext context)
        {
            if (!context.Items.TryGetValue(CustomTokenField, out var value))
            {
                return new List<System.Security.Claims.Claim>();
            }

            var result = value as List<System.Security.Claims.Claim>;
            
            if (result is null)
            {
                throw new InvalidOperationException(
                    Localizer.Localize("The field {0} has to be of type {1}", CustomResponseField,
                                       typeof(List<System.Security.Claims.Claim>).FullName));
            }

            return result;
        }

        /// <summary>
        /// Creates and stores the list on first use, e.g. on ClientClaimAuth's first claim, then
        /// returns that same instance so later adds append to it. A null or wrongly typed entry
        /// throws.
        /// </summary>
        private static List<System.Security.Claims.Claim> GetClaimsList(this HttpContext context)
        {
            List<System.Security.Claims.Claim> result = null;
            if (context.Items.TryGetValue(CustomTokenField, out var value))
            {
                if (value is null)
                {
                    throw new InvalidOperationException(Localizer.Localize("The field {0} was altered", CustomResponseField));
                }
                result = value as List<System.Security.Claims.Claim>;
                if (result is null)
                {
                    throw new InvalidOperationException(Localizer.Localize("The field {0} has to be of type {1}, instead {2}",
                        CustomResponseField, typeof(List<System.Security.Claims.Claim>).FullName, value.GetType().FullName));
                }
            }
            else
            {
                result = new List<System.Security.Claims.Claim>();
                context.Items.Add(CustomTokenField, result);
            }

            return result;
        }
    }
}
