namespace Evvovio.Authorization.Server.Token;

/// <summary>
/// Issues and revokes the tokens of the token endpoint.
/// </summary>
public interface ITokenService
{
    /// <summary>
    /// Gets the service holding the signing key.
    /// </summary>
    IJwtKeyService KeyService { get; }

    /// <summary>
    /// Generates an access token with the given claims.
    /// </summary>
    string GenerateAccessToken(IEnumerable<System.Security.Claims.Claim>? claims = null);

    /// <summary>
    /// Generates and stores a refresh token for the client; returns the value handed to the client.
    /// </summary>
    Task<string> GenerateRefreshTokenAsync(string clientId, IEnumerable<System.Security.Claims.Claim>? claims = null);

    /// <summary>
    /// Revokes a refresh token and returns the claims it carried.
    /// </summary>
    Task<TokenRevocationResult> RevokeRefreshTokenAsync(string refreshToken);
}
