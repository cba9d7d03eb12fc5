/*
 * Adds bulk add and predicate-based removal to any ICollection. Array, sequence and async-stream
 * sources all go through the collection's own Add, and removal goes through its own Remove.
 */
namespace Evvovio.Core.Extensions;

public static class CollectionExtensions
{
    // ReSharper disable once InconsistentNaming
    public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
    {
        ArgumentGuard.ThrowIfNull(collection, nameof(collection));
        ArgumentGuard.ThrowIfNull(items, nameof(items));

        foreach (var item in items)
        {
            collection.Add(item);
        }
    }

    // ReSharper disable once InconsistentNaming
    public static void AddRange<T>(this ICollection<T> collection, params T[] items)
    {
        // The cast selects the IEnumerable overload, which also does the null checks. Without it,
        // a T[] argument would bind back to this params overload and recurse.
        collection.AddRange((IEnumerable<T>)items);
    }

    // ReSharper disable once InconsistentNaming
    public static async Task AddRangeAsync<T>(this ICollection<T> collection, IAsyncEnumerable<T> items)
    {
        ArgumentGuard.ThrowIfNull(collection, nameof(collection));
        ArgumentGuard.ThrowIfNull(items, nameof(items));

        // Items are added as the async stream yields them, so if the stream throws partway, the
        // items added so far stay in the collection.
        await foreach (var item in items)
        {
            collection.Add(item);
        }
    }

    /// <summary>
    /// Removes all items in a collection matching a predicate
    /// </summary>
    public static void Remove<T>(this ICollection<T> collection, Predicate<T> predicate)
    {
        ArgumentGuard.ThrowIfNull(collection, nameof(collection));
        // Matches are first copied to a list so the collection is not modified while it is being
        // enumerated. Each matching occurrence gets its own Remove call.
        foreach (T item in collection.Where(x => predicate(x)).ToList())
        {
            collection.Remove(item);
        }
    }
}
