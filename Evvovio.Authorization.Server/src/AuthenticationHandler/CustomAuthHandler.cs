/*
 * Base for the server's authentication handlers: it seals HandleAuthenticateAsync so every
 * subclass runs its Handle delegate and returns the wrapped AuthenticateResult. Before that, it
 * checks Items for the failure marker that EvvovioAuthenticateResult.Fail sets. If the marker is
 * present, it returns NoResult without running the subclass, so a handler running after a failure
 * neither repeats the work nor calls Fail a second time, which Fail would reject with an
 * exception.
 */
using System;
using System.Threading.Tasks;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using JetBrains.Annotations;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Encodings.Web;
using Evvovio.Authorization.Server.Extensions;
using Serilog;
using ILoggerExtensions = Evvovio.Core.Logging.LoggerExtensions;

namespace Evvovio.Authorization.Server.AuthenticationHandler
{
    internal abstract class CustomAuthHandler<TOptions> : AuthenticationHandler<TOptions>
        where TOptions : AuthenticationSchemeOptions, new()
    {
        private static readonly Serilog.ILogger Log = ILoggerExtensions.ForCurrentClass(Serilog.Log.Logger);
        private static readonly ILocalizationService Localizer = Evvovio.Authorization.Server.Localizer.Instance;

        [PublicAPI]
        protected abstract Func<Task<EvvovioAuthenticateResult>> Handle { get; }

        protected CustomAuthHandler(IOptionsMonitor<TOptions> options,
                                    ILoggerFactory logger,
                                    UrlEncoder encoder,
                                    ISystemClock clock) : base(options, logger, encoder, clock)
        {
        }

        protected sealed override async Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            if (Context.Items.TryGetValue("authentication_failed", out _))
            {
                return EvvovioAuthenticateResult.NoResult().AuthenticateResult;
            }

            Log.Debug($"[Authentication] Start {this.GetType().FullName}; Request: {Context.Request.Path}");
            
            var result = await Handle().ConfigureAwait(false);

            return result.AuthenticateResult;
        }

        /// <summary>
        /// Records the grant type once per request for GrantTypeDependentAuthHandler to compare
        /// against; a second call in the same request throws.
        /// </summary>
        protected void RegisterIncomingGrantType(string grantType)
        {
            if (Context.Items.ContainsKey("grant_type"))
            {
                throw new InvalidOperationException(Localizer.Localize("Grant type has already been set"));
            }

            Context.Items.Add("grant_type", grantType);
        }
    }
}
