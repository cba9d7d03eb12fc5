namespace Evvovio.Core.Collections;

using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A dictionary whose values are unique as well as its keys, so each value maps back to one key.
/// </summary>
/// <typeparam name="TKey">The type of the keys.</typeparam>
/// <typeparam name="TValue">The type of the values.</typeparam>
public class TwoWayDictionary<TKey, TValue> : IEnumerable<KeyValuePair<TKey, TValue>>
{
    private readonly Dictionary<TKey, TValue> forward = new Dictionary<TKey, TValue>();

    private readonly Dictionary<TValue, TKey> reverse = new Dictionary<TValue, TKey>();

    /// <summary>
    /// Gets the value of the specified key.
    /// </summary>
    public TValue this[TKey key] => this.forward[key];

    /// <summary>
    /// Adds a pair; throws when the key or the value is already present.
    /// </summary>
    public void Add(TKey key, TValue value)
    {
        this.reverse.Add(value, key);
        this.forward.Add(key, value);
    }

    /// <inheritdoc />
    public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() => this.forward.GetEnumerator();

    /// <inheritdoc />
    IEnumerator IEnumerable.GetEnumerator() => this.GetEnumerator();
}
