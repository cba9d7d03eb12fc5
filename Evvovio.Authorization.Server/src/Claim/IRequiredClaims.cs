using System.Collections.Generic;

namespace Evvovio.Authorization.Server.Claim
{
    /// <summary>
    /// The claims an access token must carry.
    /// </summary>
    public interface IRequiredClaims
    {
        IEnumerable<IRequiredClaim> Claims { get; }
    }
}
