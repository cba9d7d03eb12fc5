namespace Evvovio.Core.Extensions;

/// <summary>
/// Extensions for <see cref="Dictionary{TKey,TValue}"/>
/// </summary>
public static class DictionaryExtensions
{
    /// <summary>
    /// Gets a value from the dictionary. If the key is missing, a new instance of the value is added and returned
    /// </summary>
    /// <param name="dictionary">Dictionary</param>
    /// <param name="key">Key</param>
    /// <typeparam name="TKey">Key type</typeparam>
    /// <typeparam name="TValue">Value type</typeparam>
    public static TValue GetOrAddValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key)
        where TValue : new()
    {
        ArgumentGuard.ThrowIfNull(dictionary, nameof(dictionary));
        ArgumentGuard.ThrowIfNull(key, nameof(key));

        // The dictionary is not locked, so concurrent callers can each create and store a value.
        if (!dictionary.TryGetValue(key, out var value))
        {
            value = new TValue();
            dictionary[key] = value;
        }

        return value;
    }

    /// <summary>
    /// Gets a value from the dictionary. If the key is missing, a new instance of the value is added and returned
    /// </summary>
    /// <param name="dictionary">Dictionary</param>
    /// <param name="key">Key</param>
    /// <param name="createValue">A function used to create the value if the key cannopt be found</param>
    /// <typeparam name="TKey">Key type</typeparam>
    /// <typeparam name="TValue">Value type</typeparam>
    public static TValue GetOrAddValue<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, Func<TValue> createValue)
    {
        ArgumentGuard.ThrowIfNull(dictionary, nameof(dictionary));
        ArgumentGuard.ThrowIfNull(key, nameof(key));
        ArgumentGuard.ThrowIfNull(createValue, nameof(createValue));

        if (!dictionary.TryGetValue(key, out var value))
        {
            // The factory runs only when the key is missing, and its result is stored even if it
            // is null.
            value = createValue();
            dictionary[key] = value;
        }

        return value;
    }
}
