/*
 * Holds the client claim generators supplied by dependency injection. A null list becomes an empty
 * sequence, so ClientClaimAuth then reads no claims and returns NoResult.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evvovio.Authorization.Server.Claim
{
    public sealed class ClientClaimGenerators : IClientClaimGenerators
    {
        public ClientClaimGenerators(IEnumerable<IClientClaimGenerator> claims = null)
        {
            Claims = claims ?? Enumerable.Empty<IClientClaimGenerator>();
        }

        public IEnumerable<IClientClaimGenerator> Claims { get; }
    }
}
