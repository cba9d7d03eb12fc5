namespace Evvovio.Data;

/// <summary>
/// Keeps entities of chosen types in memory, kept current by the data dispatcher.
/// </summary>
public interface IEntityCache
{
    void CacheType(Type type, LoadBehavior loadBehavior);

    bool IsCached(Type type);

    T GetEntity<T>(object id)
        where T : class;

    IEnumerable<T> GetCachedEntities<T>();

    Task WaitForDispatcherQueueAsync();
}
