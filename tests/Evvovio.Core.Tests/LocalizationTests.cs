using System.Globalization;
using Evvovio.Core.Configuration;
using Evvovio.Core.Localization;
using Xunit;

namespace Evvovio.Core.Tests;

public class LocalizationTests
{
    private static readonly ILocalizationService Localizer = LocalizationService.ForAssemblyOf<LocalizationTests>();

    [Theory]
    [InlineData("de-CH", "Save", "Speichern")]          // no de-CH file: the de file
    [InlineData("fr", "Save", "Save (neutral)")]        // no fr file: the file without culture
    [InlineData("de", "Unknown text", "Unknown text")]  // not in the file: the given text
    [InlineData("de", "$key:Unknown", "")]              // a key lookup that misses gives nothing
    public void LooksUpTheFileOfTheAssemblyAndCulture(string culture, string text, string expected)
    {
        Assert.Equal(expected, Localizer.LocalizeForCulture(new CultureInfo(culture), text));
    }

    [Fact]
    public void FormatsAndKeepsAssembliesApart()
    {
        Assert.Equal("Datei a.txt gespeichert", Localizer.LocalizeForCulture(new CultureInfo("de"), "File {0} saved", "a.txt"));
        // Evvovio.Core has no resource file, so its service returns the text unchanged.
        Assert.Equal("Save", LocalizationService.ForAssemblyOf<ConfigurationReader>().LocalizeForCulture(new CultureInfo("de"), "Save"));
    }
}
