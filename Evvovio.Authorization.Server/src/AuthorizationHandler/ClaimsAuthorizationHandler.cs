/*
 * Decides the ClaimsRequirement by checking that the authenticated user carries a claim of every
 * type listed in IRequiredClaims. Only the claim type is compared, never its value. The first
 * missing type fails the authorization context with a localized reason and stops the loop. If all
 * types are present, or the list is empty, the requirement succeeds.
 */
using System.Linq;
using System.Threading.Tasks;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Evvovio.Core.Localization;
using Microsoft.AspNetCore.Authorization;
using Serilog;
using ILoggerExtensions = Evvovio.Core.Logging.LoggerExtensions;

namespace Evvovio.Authorization.Server.AuthorizationHandler
{
    internal sealed class ClaimsAuthorizationHandler : AuthorizationHandler<ClaimsRequirement>
    {
        private static readonly ILogger Log = ILoggerExtensions.ForCurrentClass(Serilog.Log.Logger);
        private static readonly ILocalizationService Localizer = Evvovio.Authorization.Server.Localizer.Instance;
        private Evvovio.Authorization.Server.Claim.IRequiredClaims requiredClaims;

        public ClaimsAuthorizationHandler(Evvovio.Authorization.Server.Claim.IRequiredClaims requiredClaims)
        {
            this.requiredClaims = requiredClaims;
        }

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context,
                                                       ClaimsRequirement requirement)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            Log.Debug("Check authorization");
            // Pending requirements are only logged at verbose level and do not affect the outcome.
            context.PendingRequirements.ForEach(pr =>
            {
                Log.Verbose($"Pending Requirement: {pr}");
            });
              
            foreach (var requiredClaim in requiredClaims.Claims)
            {
                var fieldName = requiredClaim.Type;
                if (!context.User.Claims.Any(c => c.Type == fieldName))
                {
                    Log.Warning($"Authorization failed | Reason: {requiredClaim} does not exit");
                    // Fail marks the whole authorization context as failed, so a success from
                    // another handler cannot turn it into an overall success.
                    context.Fail(new AuthorizationFailureReason(this, Localizer.Localize("Claim is not contained")));
                    return Task.CompletedTask;
                }
            }

            Log.Debug("Authorization was successful");
            context.Succeed(requirement);
            return Task.CompletedTask;
        }
    }
}
