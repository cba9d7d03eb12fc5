using System.Security.Claims;

namespace Evvovio.Authorization.Server;

/// <summary>
/// Validates the users that ask the token endpoint for a token.
/// </summary>
public interface IUserValidator
{
    /// <summary>
    /// Checks the user name and the password.
    /// </summary>
    bool IsUserValid(string user, string password);

    /// <summary>
    /// Creates the principal of a validated user.
    /// </summary>
    ClaimsPrincipal GetClaimsPrincipal(string user, string authenticationType);

    /// <summary>
    /// Returns the user that belongs to the given windows account, or null.
    /// </summary>
    string? GetUserForWindowsAccount(string account);
}
