/*
 * Produces the effective resources for one assembly and culture from the regular and override JSON
 * files. Override entries replace regular entries by key, then the override word mappings are
 * applied to each word of every resource text. The word map is returned as well, so later lookups
 * can translate text that has no resource entry.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;
using System.Text.RegularExpressions;

// ReSharper disable once CheckNamespace
namespace Evvovio.Core.Localization;

internal sealed class OverrideMergeReader : IResourceReader
{
    private Assembly assembly;
    private CultureInfo culture;
    private string absolutePathToResourceFileDir;

    public OverrideMergeReader(Assembly assembly, CultureInfo culture, string absolutePathToResourceFileDir = null)
    {
        this.assembly = assembly;
        this.culture = culture;
        this.absolutePathToResourceFileDir = absolutePathToResourceFileDir;
    }

    /// <summary>
    /// Replaces each run of word characters found in the map and leaves punctuation, spaces and
    /// unknown words alone. With {"Car":"Vehicle"}, "Car, car!" becomes "Vehicle, car!" because
    /// lookup is case-sensitive.
    /// </summary>
    public static string OverrideWords(string input, Dictionary<string, string> overriddenWords)
    {
        if (overriddenWords == null)
        {
            return input;
        }

        MatchEvaluator evaluator = (Match x) =>
        {
            if (overriddenWords.TryGetValue(x.Value, out var value))
            {
                return value;
            }

            return x.Value;
        };

        return Regex.Replace(input, @"\w+", evaluator);
    }

    public ResourceContent ReadContent()
    {
        var reader = new JsonFileResourceReader(assembly, culture, false, absolutePathToResourceFileDir);
        var overrideResourceReader = new JsonFileResourceReader(assembly, culture, true, absolutePathToResourceFileDir);

        var resourceContent = reader.ReadContent();
        var overriddenSource = overrideResourceReader.ReadContent();

        // There is nothing to merge when the override file has neither section, or when neither
        // file has resources. In that case the regular resources and override words are returned
        // as they are.
        if ((overriddenSource.Words == null && overriddenSource.Resources == null) || (resourceContent.Resources == null && overriddenSource.Resources == null))
        {
            return new ResourceContent
            {
                Resources = resourceContent.Resources,
                Words = overriddenSource.Words
            };
        }

        // Override values win key by key, and the regular dictionary is updated in place.
        if (resourceContent.Resources != null && overriddenSource.Resources != null)
        {
            OverrideResources(resourceContent.Resources, overriddenSource.Resources);
        }
        else if (resourceContent.Resources == null)
        {
            // Only the override file has resources, so they become the base.
            resourceContent.Resources = overriddenSource.Resources;
        }

        if (overriddenSource.Words != null)
        {
            // Runs after the key merge, so override resource values are also rewritten by the word
            // map. Resources cannot be null here, because the early return covers both files
            // lacking them.
            OverrideWordsOfResources(resourceContent.Resources, overriddenSource.Words);
        }

        return new ResourceContent
        {
            Resources = resourceContent.Resources,
            Words = overriddenSource.Words
        };
    }

    private static void OverrideResources(Dictionary<string, string> resources, Dictionary<string, string> overriddenResources)
    {
        foreach (var overriddenResource in overriddenResources)
        {
            resources[overriddenResource.Key] = overriddenResource.Value;
        }
    }

    private static void OverrideWordsOfResources(Dictionary<string, string> resources, Dictionary<string, string> overriddenWords)
    {
        // Keys are copied to a list because assigning through the indexer while enumerating Keys
        // would invalidate the enumerator.
        foreach (var key in resources.Keys.ToList())
        {
            resources[key] = OverrideWords(resources[key], overriddenWords);
        }
    }
}
