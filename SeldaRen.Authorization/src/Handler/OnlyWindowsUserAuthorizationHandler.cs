/*
 * Authorizes a request only when its Windows-authenticated name claim maps to an application user.
 * The handler reads the name claim, asks IUserValidator.GetUserForWindowsAccount for a matching
 * Kürzel, and succeeds the OnlyWindowsUserRequirement only if one is returned. Each failure
 * carries a localized reason, which ChangeForbidResponseMiddleware later joins into the 403 body.
 */
using System.Linq;
using System.Threading.Tasks;

using Microsoft.AspNetCore.Authorization;

using Serilog;

using Evvovio.Authorization.Server;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Evvovio.Core.Logging;

namespace SeldaRen.Authorization.Handler
{
    public class OnlyWindowsUserAuthorizationHandler : AuthorizationHandler<OnlyWindowsUserRequirement>
    {
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();
        private static readonly ILocalizationService Localizer = SeldaRen.Authorization.Localizer.Instance;
        private IUserValidator userValidator;

        public OnlyWindowsUserAuthorizationHandler(IUserValidator userValidator)
        {
            this.userValidator = userValidator;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, OnlyWindowsUserRequirement requirement)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            // Pending requirements are only logged at Verbose level; they do not affect the
            // outcome.
            context.PendingRequirements.ForEach(pr =>
            {
                Log.Verbose($"Pending Requirement: {pr}");
            });

            // This claim type URI is the same value as ClaimTypes.Name. A missing claim and an
            // empty value both lead to the first failure below.
            string? user = context.User.Claims
                .FirstOrDefault(c => c.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/name")?.Value;

            if (string.IsNullOrEmpty(user))
            {
                context.Fail(new AuthorizationFailureReason(this, Localizer.Localize("Windows-Authentifizierung hat keinen User in den Claims geliefert.")));
                return Task.CompletedTask;
            }

            // The validator looks for a user whose stored password is "UID:" followed by this
            // account name. No match, or a match with an empty Kürzel, fails the requirement.
            if (string.IsNullOrEmpty(userValidator.GetUserForWindowsAccount(user)))
            {
                context.Fail(new AuthorizationFailureReason(this, Localizer.Localize("Es wurde kein EVVOVIO-Benutzer zum Windows-Benutzer {0} gefunden.", user)));
                return Task.CompletedTask;
            }

            Log.Debug("Successfully authorized");
            context.Succeed(requirement);
            return Task.CompletedTask;
        }
    }
}
