/*
 * JSON-deserialized shape of a resource file: text resources by key, plus a word-to-word
 * replacement map.
 */
namespace Evvovio.Core.Localization;

internal sealed class ResourceContent
{
    public Dictionary<string, string> Resources { get; set; }

    public Dictionary<string, string> Words { get; set; }
}
