using System;

using Evvovio.Metadata.Attributes;

namespace SeldaRen.Authorization
{
    /// <summary>
    /// A refresh token handed out by the token endpoint (table RefreshToken).
    /// </summary>
    [Entity]
    public interface IRefreshToken
    {
        int Id { get; }

        /// <summary>
        /// Gets or sets the SHA-256 hash of the refresh JWT; it is the value the client holds.
        /// </summary>
        string Hash { get; set; }

        /// <summary>
        /// Gets or sets the expiry time (UTC).
        /// </summary>
        DateTime Expires { get; set; }

        /// <summary>
        /// Gets or sets the client id the token was issued to.
        /// </summary>
        string Client { get; set; }

        /// <summary>
        /// Gets or sets the encoded payload (claims) of the refresh JWT.
        /// </summary>
        string Claims { get; set; }
    }
}
