using System.Collections.Generic;

namespace Evvovio.Authorization.Server.Claim
{
    /// <summary>
    /// The claims the clients must send.
    /// </summary>
    public interface IClientClaimGenerators
    {
        IEnumerable<IClientClaimGenerator> Claims { get; }
    }
}
