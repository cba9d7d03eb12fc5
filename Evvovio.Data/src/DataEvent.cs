namespace Evvovio.Data;

/// <summary>
/// The kind of a dispatched change. Created, Updated, ItemChanged and Deleted are other names of
/// the same values.
/// </summary>
public enum DataEvent
{
    ItemCreated,
    ItemModified,
    ItemDeleted,
    Created = ItemCreated,
    Updated = ItemModified,
    ItemChanged = ItemModified,
    Deleted = ItemDeleted,
}
