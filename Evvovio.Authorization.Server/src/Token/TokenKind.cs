namespace Evvovio.Authorization.Server.Token;

/// <summary>
/// The kinds of tokens the token service issues.
/// </summary>
public enum TokenKind
{
    AccessToken,
    RefreshToken
}
