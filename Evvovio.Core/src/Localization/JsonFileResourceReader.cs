/*
 * Loads localization resources from a JSON file, trying culture-specific file names from most to
 * least specific and parsing the first file that exists. A file name joins the assembly name
 * (omitted for override files), a Resources or Override keyword, the culture name and the json
 * extension. When no file exists or the JSON cannot be parsed, an empty ResourceContent is
 * returned, and parse errors are logged.
 */
using System.Globalization;
using System.Reflection;
using System.Text.Json;

using Evvovio.Core.Logging;


namespace Evvovio.Core.Localization;

internal sealed class JsonFileResourceReader : IResourceReader
{
    private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();

    private const string OverrideKeyword = "Override";

    private const string ResourceKeyword = "Resources";

    private const string FileEnding = "json";

    /// <summary>
    /// Static and settable, so changing it affects every reader not given an explicit folder. It
    /// names a subfolder of the assembly's location.
    /// </summary>
    public static string ResourceFolder { get; set; } = "Resources";

    private readonly Assembly assembly;

    private readonly CultureInfo culture;

    /// <summary>
    /// Selects override files, which have no assembly prefix and use the Override keyword.
    /// </summary>
    private readonly bool isOverride;

    /// <summary>
    /// When set, replaces the assembly-relative resource folder entirely.
    /// </summary>
    private readonly string absolutePathToResourceFileDir;

    public JsonFileResourceReader(Assembly assembly, CultureInfo culture, bool isOverride, string absolutePathToResourceFileDir = null)
    {
        this.assembly = assembly;
        this.culture = culture;
        this.isOverride = isOverride;
        this.absolutePathToResourceFileDir = absolutePathToResourceFileDir;
    }

    public ResourceContent ReadContent()
    {
        // Only the first existing candidate is read; less specific files are not merged in.
        foreach (string resourceFile in GetResourceFiles())
        {
            if (File.Exists(resourceFile))
            {
                return ParseFile(resourceFile);
            }
        }

        return new ResourceContent();
    }

    private static ResourceContent ParseFile(string fileName)
    {
        // Only deserialization is inside the try, so an error while reading the file itself
        // reaches the caller.
        string content = File.ReadAllText(fileName);
        try
        {
            return JsonSerializer.Deserialize<ResourceContent>(content);
        }
        catch (Exception ex)
        {
            Log.Error(ex, "Resource file: {0} could not be read", fileName);
        }
        return new ResourceContent();
    }

    private static bool ContainsLanguageAndRegionCode(CultureInfo culture)
    {
        return culture.Name.Contains('-', StringComparison.OrdinalIgnoreCase);
    }

    private static string RemoveRegionIfExists(CultureInfo culture)
    {
        string cultureName = culture.Name;
        if (cultureName.Contains('-', StringComparison.OrdinalIgnoreCase))
        {
            // Keeps the part before the first hyphen, so zh-Hans-CN becomes zh.
            return cultureName.Split('-')[0];
        }

        return cultureName;
    }

    private IEnumerable<string> GetResourceFiles()
    {
        // For assembly App and culture de-CH the candidates are App.Resources.de-CH.json,
        // App.Resources.de.json and App.Resources.json. For de, the first candidate is skipped.
        if (ContainsLanguageAndRegionCode(culture))
        {
            yield return GetLanguageAndRegion();
        }
        yield return GetLanguageOnly();
        yield return GetWithoutCulture();
    }

    private string GetLanguageAndRegion()
    {
        return BuildPath(assembly, culture.Name, isOverride);
    }

    private string BuildPath(Assembly assembly, string culture, bool isOverride)
    {
        ArgumentGuard.ThrowIfNull(assembly, nameof(assembly));
        ArgumentGuard.ThrowIfNull(culture, nameof(culture));

        string assemblyName = isOverride ? string.Empty : new AssemblyName(assembly.FullName).Name;

        string language = culture;
        string keyword = isOverride ? OverrideKeyword : ResourceKeyword;
        string path = absolutePathToResourceFileDir ?? Path.Join(Path.GetDirectoryName(assembly.Location), ResourceFolder);
        // Empty segments are dropped so no doubled dots appear. For example, a neutral
        // non-override file is App.Resources.json, and an override file for fr is
        // Override.fr.json.
        string fileName = string.Join('.', new[] { assemblyName, keyword, language, FileEnding }.Where(s => !string.IsNullOrEmpty(s)));

        return Path.Join(path, fileName);
    }

    private string GetLanguageOnly()
    {
        return BuildPath(assembly, RemoveRegionIfExists(culture), isOverride);
    }

    private string GetWithoutCulture()
    {
        return BuildPath(assembly, string.Empty, isOverride);
    }
}
