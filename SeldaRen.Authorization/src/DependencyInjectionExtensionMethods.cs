using System.Text.Json.Nodes;

using Microsoft.Extensions.DependencyInjection;

using Evvovio.Authorization.Server.Claim;
using Evvovio.Authorization.Server.Extensions;
using SeldaRen.Authorization.Claim;

namespace SeldaRen.Authorization
{
    public static class DependencyInjectionExtensionMethods
    {
        public static void AddTnrClaim(this IServiceCollection services)
        {
            services.AddSingleton<IServerClaimGenerator, TNrClaimProducer>();
        }

        /// <summary>
        /// Access tokens must carry the claims produced by the server (the terminal number).
        /// </summary>
        public static void AddRequiredClaims(this IServiceCollection services)
        {
            services.AddSingleton<IRequiredClaim, TNrRequiredClaim>();
        }
    }
}
