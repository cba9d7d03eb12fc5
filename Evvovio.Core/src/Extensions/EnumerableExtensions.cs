/*
 * Iteration helpers over IEnumerable. Actions can run per element synchronously, awaited one at a
 * time, or started all together and awaited as a group. There are also null filters for reference
 * and nullable value types, and a check that a sequence is non-empty with every element matching.
 */
namespace Evvovio.Core.Extensions;

public static class EnumerableExtensions
{
    public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
    {
        ArgumentGuard.ThrowIfNull(enumerable, nameof(enumerable));
        ArgumentGuard.ThrowIfNull(action, nameof(action));

        foreach (var element in enumerable)
        {
            action(element);
        }
    }

    public static async Task ForEachAsync<T>(this IEnumerable<T> enumerable, Func<T, Task> action)
    {
        ArgumentGuard.ThrowIfNull(enumerable, nameof(enumerable));
        ArgumentGuard.ThrowIfNull(action, nameof(action));

        foreach (var element in enumerable)
        {
            // Each task is awaited before the next element is pulled, so actions never overlap.
            // ConfigureAwait(false) avoids resuming on the caller's synchronization context.
            await action(element).ConfigureAwait(false);
        }
    }

    public static async Task ForEachParallelAsync<T>(this IEnumerable<T> enumerable, Func<T, Task> action)
    {
        ArgumentGuard.ThrowIfNull(enumerable, nameof(enumerable));
        ArgumentGuard.ThrowIfNull(action, nameof(action));

        List<Task> tasks = new List<Task>();
        foreach (var element in enumerable)
        {
            // Every action is started before any is awaited, so they may run concurrently, and the
            // whole sequence is enumerated up front.
            tasks.Add(action(element));
        }

        // WhenAll waits for every task to finish, even after some have failed, and then surfaces
        // the failure when awaited.
        await Task.WhenAll(tasks).ConfigureAwait(false);
    }
    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T> enumerable) where T : class
    {
        ArgumentGuard.ThrowIfNull(enumerable, nameof(enumerable));
        return enumerable.Where(x => x != null);
    }

    public static IEnumerable<T> WhereNotNull<T>(this IEnumerable<T?> enumerable) where T : struct
    {
        ArgumentGuard.ThrowIfNull(enumerable, nameof(enumerable));
        // After filtering, Value unwraps each Nullable, so int? {1, null, 3} yields int {1, 3}.
        return enumerable.Where(x => x != null).Select(x => x.Value);
    }

    public static bool AllNotEmpty<T>(this IEnumerable<T> enumerable, Predicate<T> predicate)
    {
        ArgumentGuard.ThrowIfNull(enumerable, nameof(enumerable));
        ArgumentGuard.ThrowIfNull(predicate, nameof(predicate));

        // Starts false so an empty sequence returns false, unlike Enumerable.All. For example, []
        // gives false, [2,4] with an even test gives true, and [2,3] stops at 3 with false.
        bool result = false;
        foreach (var element in enumerable)
        {
            result = true;
            if (!predicate(element))
            {
                return false;
            }
        }
        return result;
    }
}
