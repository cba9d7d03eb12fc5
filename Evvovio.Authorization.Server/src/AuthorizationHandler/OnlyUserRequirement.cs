/*
 * Marker requirement without data, met by OnlyUserAuthorizationHandler when a sub claim is
 * present.
 */
using Microsoft.AspNetCore.Authorization;

namespace Evvovio.Authorization.Server.AuthorizationHandler
{
    internal sealed class OnlyUserRequirement : IAuthorizationRequirement
    {
    }
}
