/*
 * Base for handlers tied to one grant type. It requires a form body, then compares the grant type
 * that GrantTypeHandler stored in Items with the subclass's GrantType, and runs HandleFurther only
 * when they match. A missing form fails the request, while a mismatch returns NoResult so the
 * handler for the matching grant type can answer.
 */
using Evvovio.Core.Localization;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System;
using System.Threading.Tasks;
using System.Text.Encodings.Web;

namespace Evvovio.Authorization.Server.AuthenticationHandler
{
    internal abstract class GrantTypeDependentAuthHandler<TOptions> : CustomAuthHandler<TOptions>
            where TOptions : AuthenticationSchemeOptions, new()
    {
        private static readonly Evvovio.Core.Localization.ILocalizationService Localizer = Evvovio.Authorization.Server.Localizer.Instance;

        [PublicAPI]
        protected abstract Func<Task<EvvovioAuthenticateResult>> HandleFurther { get; }

        protected GrantTypeDependentAuthHandler(IOptionsMonitor<TOptions> options,
                                                ILoggerFactory logger,
                                                UrlEncoder encoder,
                                                ISystemClock clock) : base(options, logger, encoder, clock)
        {
        }

        protected override Func<Task<EvvovioAuthenticateResult>> Handle =>
            () => Task.Run(async () =>
            {
                if (!Context.Request.HasFormContentType)
                {
                    return EvvovioAuthenticateResult.Fail(Context,
                        Localizer.Localize("Authentication requires form data (application/x-www-form-urlencoded MIME type), which is missing"));
                }

                // For example, a stored "client_credentials" checked by PasswordAuth with
                // "password" gives NoResult. An empty GrantType skips every request that has a
                // stored grant type. With no stored grant type the check passes and HandleFurther
                // runs.
                if (Context.Items.TryGetValue("grant_type", out var grantType) &&
                        (string.IsNullOrEmpty(GrantType) || (string)grantType != GrantType))
                {
                    return EvvovioAuthenticateResult.NoResult();
                }

                return await HandleFurther().ConfigureAwait(false);
            });

        protected abstract string GrantType { get; }
    }
}
