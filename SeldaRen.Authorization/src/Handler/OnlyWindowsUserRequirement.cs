using Microsoft.AspNetCore.Authorization;

namespace SeldaRen.Authorization.Handler
{
    /// <summary>
    /// Represents a <see cref="IAuthorizationRequirement"/> for users linked to a Windows account.
    /// </summary>
    public class OnlyWindowsUserRequirement : IAuthorizationRequirement
    {
    }
}
