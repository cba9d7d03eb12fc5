/*
 * Copies each claim named by the registered client claim generators from the request into the
 * per-request list of claims to include in the token. It looks in the form first and in the
 * headers second. One missing claim fails the whole request with a localized message naming its
 * type. When every claim is found, or no generators are registered, it returns NoResult, so this
 * handler never authenticates a request by itself.
 */
using System.Threading.Tasks;
using System;
using Evvovio.Authorization.Server.Claim;
using Evvovio.Authorization.Server.Extensions;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Encodings.Web;

namespace Evvovio.Authorization.Server.AuthenticationHandler
{
    internal sealed class ClientClaimAuth : CustomAuthHandler<ClientClaimAuthOptions>
    {
        private static readonly Evvovio.Core.Localization.ILocalizationService Localizer = Evvovio.Authorization.Server.Localizer.Instance;
        /// <summary>
        /// Only each generator's Type is used here, as the key to look up in the request.
        /// </summary>
        private IClientClaimGenerators claimGenerators;

        public ClientClaimAuth(IOptionsMonitor<ClientClaimAuthOptions> options,
                               ILoggerFactory logger,
                               UrlEncoder encoder,
                               ISystemClock clock,
                               IClientClaimGenerators claimGenerators) : base(options, logger, encoder, clock)
        {
            this.claimGenerators = claimGenerators;
        }

        protected override Func<Task<EvvovioAuthenticateResult>> Handle =>
            () => Task.Run(() =>
            {
                var form = Request.HasFormContentType ? Request.Form : null;

                // Read mandatory claims
                foreach (var claimGenerator in claimGenerators.Claims)
                {
                    if (!TryGetValueFromFormOtherwiseHeader(Request, claimGenerator.Type, out var claimValue))
                    {
                        return EvvovioAuthenticateResult.Fail(Context, Localizer.Localize("The claim {0} is missing.", claimGenerator.Type));
                    }
                    // Claims are appended to the token claim list kept in HttpContext.Items, in
                    // generator order.
                    Context.AddClaimToIncludeInToken(claimGenerator.Type, claimValue);
                }

                return EvvovioAuthenticateResult.NoResult();
            });

        /// <summary>
        /// A form value takes precedence over a header with the same key. The header is tried when
        /// the body is not form content or lacks the key. When neither has it, value is empty and
        /// false is returned.
        /// </summary>
        private static bool TryGetValueFromFormOtherwiseHeader(HttpRequest request, string key, out string value)
        {
            if (!request.HasFormContentType || !request.Form.TryGetValue(key, out var formValue))
            {
                if (!request.Headers.TryGetValue(key, out var headerValue))
                {
                    value = string.Empty;
                    return false;
                }
           
                value = headerValue;
                return true;
            }

            value = formValue;
            return true;
        }
    }

    internal sealed class ClientClaimAuthOptions : AuthenticationSchemeOptions
    {
    }
}
