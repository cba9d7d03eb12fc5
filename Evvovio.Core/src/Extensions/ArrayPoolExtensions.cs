/*
 * Resizes an array rented from an ArrayPool by renting a new one, copying the overlapping prefix
 * and returning the old one to the pool.
 */
using System.Buffers;

namespace Evvovio.Core.Extensions;
public static class ArrayPoolExtensions
{
    public static void Resize<T>(this ArrayPool<T> pool, ref T[] array, int newSize)
    {
        ArgumentGuard.ThrowIfNull(pool, nameof(pool));
        ArgumentGuard.ThrowIfNull(array, nameof(array));

        // Only min(newSize, old length) items are copied, so shrinking 10 items to size 4 copies
        // 4. Rent may hand back an array longer than newSize.
        int oldSize = Math.Min(newSize, array.Length);
        T[] newArray = pool.Rent(newSize);

        try
        {
            Array.Copy(array, newArray, oldSize);
        }
        catch
        {
            pool.Return(newArray);
            throw;
        }

        pool.Return(array);
        array = newArray;
    }
}
