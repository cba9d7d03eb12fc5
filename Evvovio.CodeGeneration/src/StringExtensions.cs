using Evvovio.Core;

namespace Evvovio.CodeGeneration;

/// <summary><see langword="String" /> Extensionmethods</summary>
public static class StringExtensions
{
    /// <summary>Converts the string value to camel casing</summary>
    /// <param name="value">Value to be converted</param>
    /// <returns>The camel cased value</returns>
    public static string ToCamelCase(this string value)
    {
        // An empty string would make value[0] throw, so it is rejected up front.
        ArgumentGuard.ThrowIfNullOrEmpty(value, nameof(value));

        // Only the first character changes; "URLValue" becomes "uRLValue".
        return char.ToLowerInvariant(value[0]) + value[1..];
    }
}
