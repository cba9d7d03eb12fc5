/*
 * Shared base for token services. It holds the key service and signs HMAC-SHA256 JWTs whose issuer
 * and audience are both the key service's issuer. It validates tokens against the same parameters
 * and hashes strings for use as lookup keys. Subclasses decide how access and refresh tokens are
 * issued and stored.
 */
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using Evvovio.Core.Logging;
using Microsoft.IdentityModel.Tokens;
using Serilog;
using static Evvovio.Authorization.Constants;

namespace Evvovio.Authorization.Server.Token;

using Claim = System.Security.Claims.Claim;

public abstract class TokenServiceBase : ITokenService
{
    private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    public abstract string GenerateAccessToken(IEnumerable<Claim>? claims = null);
    public abstract Task<string> GenerateRefreshTokenAsync(string clientId, IEnumerable<Claim>? claims = null);
    public abstract Task<TokenRevocationResult> RevokeRefreshTokenAsync(string refreshToken);

    protected TokenServiceBase(IJwtKeyService jwtKeyService)
    {
        KeyService = jwtKeyService;
    }

    public IJwtKeyService KeyService { get; init; }

    public bool IsTokenValid(string token)
    {
        Log.Debug("Validating token.");
        try
        {
            // This throws on a bad signature, issuer, audience or lifetime; only the two exception
            // kinds below become false, and others propagate.
            new JwtSecurityTokenHandler().ValidateToken(token, KeyService.ValidationParameters, out _);
        }
        catch (ArgumentException)
        {
            // Malformed input is rejected without logging.
            return false;
        }
        catch (SecurityTokenException exception)
        {
            Log.Error($"Token is invalid: {exception.Message}");
            return false;
        }

        Log.Debug("Token is valid");
        return true;
    }

    protected static string ComputeSha256Hash(string rawData)
    {
        using var sha256 = SHA256.Create();
        byte[] hashBytes = sha256.ComputeHash(Encoding.UTF8.GetBytes(rawData));
        // Uppercase hex of the 32-byte digest, always 64 characters.
        return Convert.ToHexString(hashBytes);
    }

    /// <summary>
    /// Generates an access/refresh token, based on the specified tokenKind.
    /// </summary>
    /// <param name="tokenKind">The kind of token to generate.</param>
    /// <param name="claims">The claims to be embedded within the token.</param>
    /// <returns>A token represented as a string.</returns>
    protected string GenerateTokenInternal(TokenKind tokenKind = TokenKind.AccessToken, IEnumerable<Claim>? claims = null)
    {
        Log.Debug($"Generating {(tokenKind is TokenKind.AccessToken ? "AccessToken" : "RefreshToken")}.");

        // Incoming noise and aud claims, such as those read back from an earlier token, are
        // dropped so the new token carries one fresh noise value and the audience set below.
        claims = claims?.Where(claim => claim.Type is not "noise" and not "aud");

        var credentials = new SigningCredentials(KeyService.SecurityKey, SecurityAlgorithms.HmacSha256);
        var expiration = tokenKind is TokenKind.AccessToken
            ? TokenProperty.AccessTokenExpirationTime
            : TokenProperty.RefreshTokenExpirationTime;
        // 64 random bytes, 88 Base64 characters, make tokens with equal claims and expiry differ.
        var jwtNoiseClaim = new Claim("noise",
            Convert.ToBase64String(RandomNumberGenerator.GetBytes(64)));

        // With null claims the token holds only the noise claim.
        claims = claims?.Append(jwtNoiseClaim) ?? new List<Claim> { jwtNoiseClaim };

        // No not-before time is given; expiry is the TokenProperty value chosen above for the
        // token kind.
        var securityToken = new JwtSecurityToken(KeyService.Issuer, KeyService.Issuer, claims,
            expires: expiration, signingCredentials: credentials);

        Log.Debug($"Token Data: [Valid To: Subject: {securityToken.Subject} | Issued At: {securityToken.IssuedAt} | {securityToken.ValidTo}]");

        return new JwtSecurityTokenHandler().WriteToken(securityToken);
    }
}
