/*
 * Issues refresh tokens kept in a process-local dictionary, keyed by the SHA-256 hex hash of each
 * signed JWT. Callers get only the hash. Revoking removes the entry and returns the stored token's
 * claims. Entries are lost when the process restarts.
 */
using System.Collections.Concurrent;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using Evvovio.Core.Logging;
using Serilog;

namespace Evvovio.Authorization.Server.Token;

using Claim = System.Security.Claims.Claim;

internal sealed class InMemoryTokenService : TokenServiceBase
{
    /// <summary>
    /// Maps each hash to the full JWT text; the hash is what the client holds as its refresh token.
    /// </summary>
    private ConcurrentDictionary<string, string> generatedRefreshTokens = new();

    public InMemoryTokenService(IJwtKeyService keyService) : base(keyService)
    {
    }

    public override string GenerateAccessToken(IEnumerable<Claim>? claims = null)
    {
        return GenerateTokenInternal(TokenKind.AccessToken, claims);
    }

    public override Task<string> GenerateRefreshTokenAsync(string clientId, IEnumerable<Claim>? claims = null)
    {
        var token = GenerateTokenInternal(TokenKind.RefreshToken, claims);
        var hash = ComputeSha256Hash(token);

        // The random noise claim makes each token distinct, so a repeated hash is not expected and
        // is rejected.
        if (!generatedRefreshTokens.TryAdd(hash, token))
        {
            Log.Error("Token has already been added");

            throw new InvalidOperationException(
                Localizer.Localize("Invalid state; Token has already been added."));
        }

        return Task.FromResult(hash);
    }

    public override Task<TokenRevocationResult> RevokeRefreshTokenAsync(string refreshToken)
    {
        Log.Debug("Revoking token.");

        // TryRemove makes revocation one-shot: a second call with the same hash, or an unknown
        // value, gets Success false and no claims.
        if (!generatedRefreshTokens.TryRemove(refreshToken, out string? key))
        {
            Log.Debug("Token could not be revoked.");
            return Task.FromResult(new TokenRevocationResult());
        }

        Log.Debug("Token successfully revoked.");
        // A claim type that repeats in the stored token maps to an array of its values.
        var claims = new JwtSecurityTokenHandler()
            .ReadJwtToken(key).Claims.GroupBy(c => c.Type)
            .ToDictionary(g => g.Key, g => g.Count() == 1 ? (object)g.First().Value : g.Select(c => c.Value).ToArray());

        // The claims also include the iss, aud, exp and noise entries written into the token;
        // GenerateTokenInternal drops noise and aud again if these claims are reused.
        return Task.FromResult(new TokenRevocationResult(true, claims));
    }
    private static readonly ILogger Log =
        Serilog.Log.Logger.ForCurrentClass();

    private static readonly Core.Localization.ILocalizationService Localizer =
        Authorization.Server.Localizer.Instance;
}

public record TokenRevocationResult
{
    public bool Success { get; set; }
    public IDictionary<string, object> Claims { get; } = new Dictionary<string, object>();

    /// <summary>
    /// The default result has Success false and an empty claim map.
    /// </summary>
    public TokenRevocationResult() { }
    public TokenRevocationResult(bool success, IDictionary<string, object> claims)
    {
        Success = success;
        Claims = claims;
    }
}
