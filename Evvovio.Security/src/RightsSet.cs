/*
 * Container for a user's raw rights, one settable set per kind, as deserialized by the HTTP
 * provider; each set starts empty.
 */
using Evvovio.Security.Model;

namespace Evvovio.Security;

public class RightsSet {
    public ISet<ActionRight> ActionRights { get; set; } = new HashSet<ActionRight>();

    public ISet<VisualRight> VisualRights { get; set; } = new HashSet<VisualRight>();

    public ISet<DataRight> DataRights { get; set; } = new HashSet<DataRight>();

    public ISet<FieldRight> FieldRights { get; set; } = new HashSet<FieldRight>();

    public ISet<FieldValueRight> FieldValueRights { get; set; } = new HashSet<FieldValueRight>();
}
