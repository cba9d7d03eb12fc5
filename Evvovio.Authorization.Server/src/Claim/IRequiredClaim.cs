namespace Evvovio.Authorization.Server.Claim
{
    /// <summary>
    /// A claim an access token must carry.
    /// </summary>
    public interface IRequiredClaim
    {
        /// <summary>
        /// Gets the claim type.
        /// </summary>
        string Type { get; }
    }
}
