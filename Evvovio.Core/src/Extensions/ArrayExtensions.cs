/*
 * Builds new arrays with extra elements at the front or end. The input array is never changed, and
 * each call allocates a fresh, longer array, except AddRange with nothing to append.
 */
namespace Evvovio.Core.Extensions;

public static class ArrayExtensions
{
    public static T[] InsertFirst<T>(this T[] items, T item)
    {
        ArgumentGuard.ThrowIfNull(items, nameof(items));
        T[] newArray = new T[items.Length + 1];
        // Shifts every existing element one slot to the right, which leaves index 0 free for the
        // new item.
        Array.Copy(items, 0, newArray, 1, items.Length);
        newArray[0] = item;
        return newArray;
    }

    public static T[] Add<T>(this T[] items, T item)
    {
        ArgumentGuard.ThrowIfNull(items, nameof(items));
        T[] newArray = new T[items.Length + 1];
        Array.Copy(items, 0, newArray, 0, items.Length);
        newArray[items.Length] = item;
        return newArray;
    }

    public static T[] AddRange<T>(this T[] items, params T[] itemsToAppend)
    {
        ArgumentGuard.ThrowIfNull(items, nameof(items));
        ArgumentGuard.ThrowIfNull(itemsToAppend, nameof(itemsToAppend));

        if (itemsToAppend.Length == 0)
        {
            // Returns the same instance, not a copy, when nothing is appended.
            return items;
        }

        T[] newArray = new T[items.Length + itemsToAppend.Length];
        Array.Copy(items, 0, newArray, 0, items.Length);
        Array.Copy(itemsToAppend, 0, newArray, items.Length, itemsToAppend.Length);
        return newArray;
    }
}
