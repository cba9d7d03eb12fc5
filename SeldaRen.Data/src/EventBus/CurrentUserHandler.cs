/*
 * Every bus event gets the authenticated caller's user id, stored under SachbearbeiterId. The id
 * comes from the principal of the current HTTP context and is resolved through IUserResolver. When
 * there is no context, no authenticated identity or an empty id, the parameter is added with null.
 */
using System;
using System.Security.Claims;
using Evvovio.Common;
using Evvovio.Core;
using Evvovio.Core.EventBus;
using Evvovio.Core.Logging;
using Evvovio.Security;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace SeldaRen.Data.EventBus
{
    public class CurrentUserHandler : EventBusHandler<IBusEvent>
    {
        private readonly IServiceProvider serviceProvider;
        private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        public CurrentUserHandler(IServiceProvider serviceProvider)
        {
            this.serviceProvider = serviceProvider;
        }

        public override void ProcessInternal(IBusEvent busEvent)
        {
            ArgumentGuard.ThrowIfNull(busEvent, nameof(busEvent));

            var currentUserName = GetCurrentUserName();
            // The parameter is added even when the name is null.
            busEvent.AddParameter(EventParameterKey.SachbearbeiterId, currentUserName);
        }

        private string? GetCurrentUserName()
        {
            using var logScope = Log.LogScope(nameof(GetCurrentUserName));
            var claimsPrincipal = GetPrincipalFromHttpContext();

            // Anonymous requests and requests without a principal yield null rather than an id.
            return claimsPrincipal != null && claimsPrincipal.Identity is { IsAuthenticated: true }
                ? GetUserIdFromPrincipal(claimsPrincipal)
                : null;
        }

        private ClaimsPrincipal? GetPrincipalFromHttpContext()
        {
            // Calls made outside an HTTP request have no HttpContext, and the null-conditional
            // chain turns that into a null principal.
            return serviceProvider == null ? null : serviceProvider.GetRequiredService<IHttpContextAccessor>()?.HttpContext?.User;
        }

        private string? GetUserIdFromPrincipal(ClaimsPrincipal user)
        {
            if (serviceProvider == null)
            {
                return null;
            }

            var userResolver = serviceProvider.GetRequiredService<IUserResolver>();
            // The resolver's result is used only if it is a string. Any other type becomes null,
            // and so does an empty string.
            var userId = userResolver.GetUserId(user) as string;

            return string.IsNullOrEmpty(userId) ? null : userId;
        }
    }
}
