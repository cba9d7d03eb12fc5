namespace Evvovio.Authorization.Server.Claim
{
    /// <summary>
    /// A claim the client must send (form field or header) to get a token.
    /// </summary>
    public interface IClientClaimGenerator
    {
        /// <summary>
        /// Gets the claim type, which is also the name of the form field or header.
        /// </summary>
        string Type { get; }
    }
}
