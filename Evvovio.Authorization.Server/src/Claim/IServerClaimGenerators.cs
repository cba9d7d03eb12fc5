using System.Collections.Generic;

namespace Evvovio.Authorization.Server.Claim
{
    /// <summary>
    /// The claim generators of the server.
    /// </summary>
    public interface IServerClaimGenerators
    {
        IEnumerable<IServerClaimGenerator> ClaimGenerators { get; }
    }
}
