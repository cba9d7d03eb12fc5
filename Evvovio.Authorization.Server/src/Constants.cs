namespace Evvovio.Authorization;

/// <summary>
/// Constants of the authorization server.
/// </summary>
public static class Constants
{
    /// <summary>
    /// The lifetimes of the issued tokens. They are set once at start and apply process-wide.
    /// </summary>
    public static class TokenProperty
    {
        /// <summary>
        /// Gets or sets the lifetime of an access token.
        /// </summary>
        public static TimeSpan AccessTokenLifeTime { get; set; }

        /// <summary>
        /// Gets or sets the lifetime of a refresh token.
        /// </summary>
        public static TimeSpan RefreshTokenLifeTime { get; set; }

        /// <summary>
        /// Gets the expiration time (UTC) of an access token issued now.
        /// </summary>
        public static DateTime AccessTokenExpirationTime => DateTime.UtcNow.Add(AccessTokenLifeTime);

        /// <summary>
        /// Gets the expiration time (UTC) of a refresh token issued now.
        /// </summary>
        public static DateTime RefreshTokenExpirationTime => DateTime.UtcNow.Add(RefreshTokenLifeTime);
    }
}
