/*
 * Implements IGrouping by pairing a key with a stored sequence; enumerating the grouping
 * enumerates that stored sequence again each time.
 */
using System.Collections;

namespace Evvovio.Data.Remote.Json;

public class Grouping<TKey, TItem>: IGrouping<TKey, TItem>
{
    public TKey Key { get; }

    public IEnumerable<TItem> Items { get; }

    public Grouping(TKey key, IEnumerable<TItem> items)
    {
        Key = key;
        Items = items;
    }

    public IEnumerator<TItem> GetEnumerator() => Items.GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
}
