namespace Evvovio.Data;

/// <summary>
/// The state of a tracked entity. New and Unmodified are other names of Added and Unchanged.
/// </summary>
public enum EntityState
{
    Detached,
    Unchanged,
    Deleted,
    Modified,
    Added,
    Unmodified = Unchanged,
    New = Added,
}
