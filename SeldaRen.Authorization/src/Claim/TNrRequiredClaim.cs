using Evvovio.Authorization.Server.Claim;

namespace SeldaRen.Authorization.Claim
{
    /// <summary>
    /// Access tokens must carry the terminal number (see <see cref="TNrClaimProducer"/>).
    /// </summary>
    public class TNrRequiredClaim : IRequiredClaim
    {
        public string Type => TNrClaimProducer.ClaimType;
    }
}
