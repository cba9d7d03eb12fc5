/*
 * Event data holding the affected user ids, copied into a hash set; the shared Empty instance has
 * none.
 */
namespace Evvovio.Security;

public class RightsChangedEventArgs : EventArgs
{
    public static readonly RightsChangedEventArgs Empty = new RightsChangedEventArgs(Enumerable.Empty<object>());

    public RightsChangedEventArgs(IEnumerable<object> affectedUserIds) {
        AffectedUserIds = affectedUserIds.ToHashSet();
    }

    public ISet<object> AffectedUserIds { get; }
}
