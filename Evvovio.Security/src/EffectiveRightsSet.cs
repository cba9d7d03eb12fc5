/*
 * Holds compiled rights: action rights keyed by integer id, visual rights keyed by string, and
 * per-type rights in a concurrent dictionary.
 */
using System.Collections.Concurrent;
using Evvovio.Security.Model;

namespace Evvovio.Security;

public class EffectiveRightsSet {
    public IDictionary<int, OrganizationalUnits> ActionRights { get; } = new Dictionary<int, OrganizationalUnits>();

    public IDictionary<string, OrganizationalUnits> VisualRights { get; } = new Dictionary<string, OrganizationalUnits>();

    public IDictionary<Type, RightsPerType> RightsPerType { get; } = new ConcurrentDictionary<Type, RightsPerType>();
}
