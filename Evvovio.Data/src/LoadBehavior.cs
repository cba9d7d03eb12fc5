namespace Evvovio.Data;

/// <summary>
/// When the entities of a cached type are loaded.
/// </summary>
public enum LoadBehavior
{
    /// <summary>All entities are loaded on the first read.</summary>
    LazyLoadAll,

    /// <summary>All entities are loaded when the type is cached.</summary>
    LoadImmediately,
}
