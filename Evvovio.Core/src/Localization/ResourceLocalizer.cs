using System.Globalization;
using System.Reflection;

namespace Evvovio.Core.Localization;

internal sealed class ResourceLocalizer : IStringLocalizer
{
    private CultureInfo currentCulture;

    private ResourceContent content;

    private readonly object resourcesLock = new();

    public ResourceLocalizer(Assembly assembly, CultureInfo currentCulture)
    {
        this.currentCulture = currentCulture;
        content = new OverrideMergeReader(assembly, currentCulture).ReadContent();
    }

    public LocalizedString this[string name] => new(name, GetOrUpdateResource(name));

    public LocalizedString this[string name, params object[] arguments]
    {
        get
        {
            // Formats with this localizer's culture, not the thread's culture.
            return new LocalizedString(name, string.Format(currentCulture, GetOrUpdateResource(name), arguments));
        }
    }

    private string GetOrUpdateResource(string name)
    {
        // The "$key:" prefix marks a lookup by key only. It has 5 characters, so "$key:Save" looks
        // up "Save".
        bool startsWithKey = name?.StartsWith("$key:", StringComparison.Ordinal) == true;
        string text = startsWithKey ? name[5..] : name;

        lock (resourcesLock)
        {
            if (content.Resources != null && content.Resources.TryGetValue(text, out string value))
            {
                // A found text is returned as stored. Word overrides were already applied when the
                // files were merged.
                text = value;
            }
            else if (!startsWithKey)
            {
                // If the key is not supplied, fallback to the override merge dictionary
                string overriddenWords = OverrideMergeReader.OverrideWords(text, content.Words);
                // Caches the result so the next lookup of the same text skips the regex.
                UpdateResources(text, overriddenWords);

                text = overriddenWords;
            }
            else
            {
                // If its not found and starts with a $key, fallback to empty string
                text = string.Empty;
            }
        }

        return text;
    }

    // This method is only used when no key is provided, and it is meant to locate a word specific localization in the "Words"
    // collection. If the localization isn't contained, then it will be put in as it was provided
    // as part of the "Resources" collection, so the resource files can be updated.
    private void UpdateResources(string textToLocalize, string localizedText)
    {
        content.Resources ??= new Dictionary<string, string>();

        if (!content.Resources.ContainsKey(textToLocalize))
        {
            content.Resources[textToLocalize] = localizedText;
        }
    }
}
