/*
 * Checks that FreieFelderVorlagenProvider reads templates from FFDefault.cfg and FFKanzlei.cfg in
 * the Config folder below the ini directory. It keeps only the templates that fit the provided
 * locale and lets a Kanzlei template replace a default one of the same name. The two stubs supply
 * just the ini directory and the locale.
 */
using Evvovio.BusinessModel;
using Evvovio.Common.FreieFelder;
using Evvovio.Common.Services;
using Evvovio.Legacy.Settings;

namespace Evvovio.Common.Tests;

public class FreieFelderTests
{
    private sealed class Registry : IEvvovioRegistry
    {
        public string IniPath => Path.Combine(IniDirectory, "Evvovio.ini");

        public string IniDirectory { get; init; }

        public string Sachbearbeiter => null;

        public string TerminalNummer { get; set; }

        public string FeaturesPath => null;
    }

    private sealed class LocaleProvider : ILocaleProvider
    {
        public Locale Locale => Locale.Österreich;
    }

    private const string Default = """
        <FreieFelder>
          <AktFelder>
            <Vorlage Name="Unfall" Locale="0">
              <Feld Name="Gegner" RelPfad="Gegner" Format="LON" />
              <Gruppe Name="Fahrzeug"><Feld Name="Kennzeichen" RelPfad="Fahrzeug.Kennzeichen" /></Gruppe>
            </Vorlage>
            <Vorlage Name="Miete" Locale="2"><Feld Name="Objekt" /></Vorlage>
            <Vorlage Name="Inkasso"><Feld Name="Alt" /></Vorlage>
          </AktFelder>
          <NamFelder><Vorlage Name="Person"><Feld Name="Hobby" /></Vorlage></NamFelder>
        </FreieFelder>
        """;

    [Fact]
    public void ReadsTheTemplatesOfTheLocaleWithTheKanzleiTemplatesReplacingTheDefaults()
    {
        var iniDirectory = Directory.CreateTempSubdirectory("ff-").FullName;
        var config = Directory.CreateDirectory(Path.Combine(iniDirectory, "Config")).FullName;
        File.WriteAllText(Path.Combine(config, "FFDefault.cfg"), Default);
        var provider = new FreieFelderVorlagenProvider(new LocaleProvider(), new Registry { IniDirectory = iniDirectory });

        var vorlagen = provider.GetVorlagenFor<IAkt>().ToList();
        // Miete carries a different Locale value and is dropped. Inkasso has no Locale attribute
        // and is kept, in file order after Unfall.
        Assert.Equal(new[] { "Unfall", "Inkasso" }, vorlagen.Select(x => x.Name));
        // Flatten lists a template's fields together with those inside its groups. Kennzeichen has
        // no Format attribute, so its Format is null.
        Assert.Equal(new[] { ("Gegner", "LON"), ("Kennzeichen", null) }, vorlagen.Take(1).Flatten().Select(x => (x.Name, x.Format)));
        Assert.Equal("Fahrzeug.Kennzeichen", vorlagen[0].Gruppen.Single().FreieFelder.Single().RelPfad);

        // A Kanzlei file written later is read on the next call.
        File.WriteAllText(Path.Combine(config, "FFKanzlei.cfg"), """<FreieFelder><AktFelder><Vorlage Name="Inkasso"><Feld Name="Neu" /></Vorlage></AktFelder></FreieFelder>""");

        // The Kanzlei Inkasso replaces the default one, so Alt is gone and Neu follows the two
        // Unfall fields. The file is read again on this call, not cached from the first.
        Assert.Equal(new[] { "Gegner", "Kennzeichen", "Neu" }, provider.GetVorlagenFor<IAkt>().Flatten().Select(x => x.Name));
        Assert.Equal("Hobby", provider.GetVorlagenFor<IPerson>().Flatten().Single().Name);
    }
}
