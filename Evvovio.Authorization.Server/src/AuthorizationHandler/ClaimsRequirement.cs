/*
 * Marker requirement without data; ClaimsAuthorizationHandler decides it from the required claim
 * types.
 */
using Microsoft.AspNetCore.Authorization;

namespace Evvovio.Authorization.Server.AuthorizationHandler
{
    internal sealed class ClaimsRequirement : IAuthorizationRequirement
    {
    }
}
