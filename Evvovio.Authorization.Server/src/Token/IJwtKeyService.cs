using Microsoft.IdentityModel.Tokens;

namespace Evvovio.Authorization.Server.Token;

/// <summary>
/// Holds the key that signs and validates the tokens.
/// </summary>
public interface IJwtKeyService
{
    /// <summary>
    /// Gets the signing key.
    /// </summary>
    SecurityKey SecurityKey { get; }

    /// <summary>
    /// Gets the issuer (and audience) of the tokens.
    /// </summary>
    string Issuer { get; }

    /// <summary>
    /// Gets the parameters that validate a token.
    /// </summary>
    TokenValidationParameters ValidationParameters { get; }
}
