/*
 * Integration tests for the generated model. Data is written through one context, which is
 * disposed, and then read through a new one: with filter and Include, by lazy navigation, by raw
 * SQL against the mapped tables and codes, through a filter helper and through the generated
 * serializer. Each test writes its own Causa or marker values and reads only the rows that match
 * them. The last test checks that the generated assembly is loaded again from the cache directory.
 */
using System.Buffers;
using Evvovio.BusinessModel;
using Evvovio.BusinessModel.Extensions;
using Evvovio.Data.Extensions;
using Xunit;

namespace Evvovio.CodeGeneration.Tests;

public class EntityAssemblyTests
{
    private static readonly GeneratedModel Model = GeneratedModel.Instance;

    /// <summary>
    /// Saves a person and an Akt linked through Klient1 in one SaveChanges and returns both
    /// generated ids. Name1 becomes "Huber " plus causa, which the tests assert.
    /// </summary>
    private static (int AktId, int PersonId) SaveAktWithKlient(string causa)
    {
        using var context = Model.EvvovioContextFactory.CreateContext();
        var person = context.Create<IPerson>();
        person.Name1 = "Huber " + causa;
        var akt = context.Create<IAkt>();
        akt.Causa = causa;
        akt.Klient1 = person;
        context.SaveChanges();
        return (akt.Id, person.Id);
    }

    [Fact]
    public void SavedAktIsReadBackWithFilterAndInclude()
    {
        var (aktId, personId) = SaveAktWithKlient("Include");

        using var context = Model.EvvovioContextFactory.CreateContext();
        // Lazy loading is off, so Klient1 can only have been filled by the Include below.
        context.ChangeTracker.IsLazyLoadingEnabled = false;
        var akt = context.Akten.Where(x => x.Causa == "Include").Include(x => x.Klient1).Single();

        Assert.Equal(aktId, akt.Id);
        Assert.Equal(personId, akt.Klient1Id);
        Assert.Equal("Huber Include", akt.Klient1.Name1);
    }

    [Fact]
    public void NavigationLoadsOnFirstAccess()
    {
        SaveAktWithKlient("Lazy");

        using var context = Model.EvvovioContextFactory.CreateContext();
        // Lazy loading keeps its default and nothing is included, so the assertion depends on
        // Klient1 loading when it is first read.
        var akt = context.Akten.Single(x => x.Causa == "Lazy");

        Assert.Equal("Huber Lazy", akt.Klient1.Name1);
    }

    [Fact]
    public void TerminArtIsStoredAsItsCodeInTheTableTheFilterSqlReads()
    {
        using (var context = Model.EvvovioContextFactory.CreateContext())
        {
            context.Create<ITermin>().Art = TerminArt.Wiedervorlage;
            context.SaveChanges();
        }

        using var readContext = Model.EvvovioContextFactory.CreateContext();
        // The SQL filters on the stored code 'W', so the test passes only if Wiedervorlage is
        // written as that code and read back as the enum value.
        var termin = readContext.Termine.FromSqlRaw("SELECT * FROM Termin WHERE Art = 'W'").Single();

        Assert.Equal(TerminArt.Wiedervorlage, termin.Art);
    }

    [Fact]
    public void ExtendingInterfaceIsStoredInTheTableOfTheExtendedType()
    {
        using (var context = Model.EvvovioContextFactory.CreateContext())
        {
            ((ILeistungErweiterungSonderprogramme)context.Create<ILeistung>()).Sachbearbeiter1 = "XY";
            context.SaveChanges();
        }

        using var readContext = Model.EvvovioContextFactory.CreateContext();
        var leistung = readContext.LeistungenInklusiveVorlagen.FromSqlRaw("SELECT * FROM Leistung WHERE SB = 'XY'").Single();

        Assert.Equal("XY", ((ILeistungErweiterungSonderprogramme)leistung).Sachbearbeiter1);
    }

    [Fact]
    public void LeistungenFilterLeavesOutTheServicesOfTemplateFiles()
    {
        using (var context = Model.EvvovioContextFactory.CreateContext())
        {
            // Both Leistungen get Sachbearbeiter1 "FV" and so match the WhereSql. They differ only
            // in their Akt's AKurz.
            foreach (var aKurz in new[] { "Vorlage Filter", "Filter" })
            {
                var leistung = context.Create<ILeistung>();
                leistung.Akt = context.Create<IAkt>();
                leistung.Akt.AKurz = aKurz;
                ((ILeistungErweiterungSonderprogramme)leistung).Sachbearbeiter1 = "FV";
            }

            context.SaveChanges();
        }

        using var readContext = Model.EvvovioContextFactory.CreateContext();
        // Only the Leistung whose Akt has AKurz "Filter" is expected back; the one under the
        // template Akt "Vorlage Filter" is left out.
        var leistungen = readContext.GetLeistungenFromFilter("""<Filter WhereSql="Leistung.SB = 'FV'" />""", "XY").ToList();

        Assert.Equal("Filter", Assert.Single(leistungen).Akt.AKurz);
    }

    [Fact]
    public void GeneratedSerializerRoundTripsAnEntityGraph()
    {
        SaveAktWithKlient("Json");
        using var context = Model.EvvovioContextFactory.CreateContext();
        var akt = context.Akten.Where(x => x.Causa == "Json").Include(x => x.Klient1).Single();

        var buffer = new ArrayBufferWriter<byte>();
        // Deserializes from a copy of the written bytes, so copy is a new graph. Its Klient1 comes
        // from the serialized Include.
        Model.Serializer.Serialize(akt, buffer);
        var copy = Model.Serializer.Deserialize<IAkt>(new MemoryStream(buffer.WrittenMemory.ToArray()));

        Assert.Equal(akt.Id, copy.Id);
        Assert.Equal("Huber Json", copy.Klient1.Name1);
    }

    [Fact]
    public void SecondStartLoadsTheCachedAssembly()
    {
        // Requires that the model's first start found no cache. A generator must then load the
        // assembly from the cache directory, and that assembly must contain the context type.
        Assert.True(Model.FirstStartFoundNoCache);

        var assembly = Model.CreateGenerator().LoadCachedAssembly();

        Assert.StartsWith(GeneratedModel.CacheDirectory, assembly.Location, StringComparison.Ordinal);
        Assert.NotNull(assembly.GetType("SeldaRen.BusinessModel.EvvovioContext"));
    }
}
