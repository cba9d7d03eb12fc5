/*
 * Pairs a lookup name with its resulting text; ToString and the string conversion both yield the
 * text.
 */
namespace Evvovio.Core.Localization;

/// <summary>
/// A text looked up by name.
/// </summary>
public sealed class LocalizedString
{
    public LocalizedString(string name, string value)
    {
        Name = name;
        Value = value;
    }

    public string Name { get; }

    public string Value { get; }

    /// <summary>
    /// A null instance converts to null.
    /// </summary>
    public static implicit operator string(LocalizedString localizedString) => localizedString?.Value;

    public override string ToString() => Value;
}
