namespace Evvovio.Data;

/// <summary>
/// The tracking state of a data context.
/// </summary>
public interface IChangeTracker
{
    bool TrackEntities { get; set; }

    bool IsLazyLoadingEnabled { get; set; }

    IEnumerable<IEntityInfo> Entities { get; }

    IEntityInfo Entity(object entity);
}
