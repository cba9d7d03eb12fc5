/*
 * Succeeds the OnlyUserRequirement when the user has a claim whose type is exactly "sub".
 * ConfigurationOfJwtBearerOptions turns off inbound claim mapping so that this name survives token
 * validation.
 */
using System.Linq;
using System.Threading.Tasks;
using Evvovio.Core;
using Evvovio.Core.Extensions;
using Microsoft.AspNetCore.Authorization;
using Serilog;
using ILoggerExtensions = Evvovio.Core.Logging.LoggerExtensions;

namespace Evvovio.Authorization.Server.AuthorizationHandler
{
    internal sealed class OnlyUserAuthorizationHandler : AuthorizationHandler<OnlyUserRequirement>
    {
        private static readonly ILogger Log = ILoggerExtensions.ForCurrentClass(Serilog.Log.Logger);

        protected override Task HandleRequirementAsync(AuthorizationHandlerContext context, OnlyUserRequirement requirement)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            Log.Debug("Check authorization");
            context.PendingRequirements.ForEach(pr =>
            {
                Log.Verbose($"Pending Requirement: {pr}");
            });

            var userId = context.User.Claims.FirstOrDefault(c => c.Type == "sub")?.Value;
            // Without a sub claim, neither Succeed nor Fail is called, so the requirement stays
            // pending and the policy fails unless another handler meets it.
            if (userId != null)
            {
                Log.Debug("Authorization was successful");
                context.Succeed(requirement);
            }
            return Task.CompletedTask;
        }
    }
}
