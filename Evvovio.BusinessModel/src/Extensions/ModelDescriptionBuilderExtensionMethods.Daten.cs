/*
 * Assigns every type of the Daten database to IDatenContext. For some types it also sets the
 * table, and the columns whose names differ from the property names; ITermin.Art gets a value
 * conversion as well. Each type is configured through its own Type<T>() call chain. The types
 * listed at the end get only a context here, with no table or column name.
 */
using System.Linq;
using Evvovio.CodeGeneration;

namespace Evvovio.BusinessModel.Extensions
{
    public static partial class ModelDescriptionBuilderExtensionMethods
    {
        /// <summary>
        /// Mappt die Typen der Daten-Datenbank. Tabellen- und Spaltennamen sind die, die das SQL der Filter in
        /// <see cref="EvvovioContextExtensions" /> verwendet.
        /// </summary>
        private static void MapDatenTypes(ModelDescriptionBuilder modelDescriptionBuilder)
        {
            // The Akt key Id is stored in column ANr. The AktId properties of Termin, Dokument,
            // OffenePosten and Leistung below are also mapped to ANr, so they share the column
            // name of the Akt key.
            modelDescriptionBuilder.Type<IAkt>().ToTable("Akten").ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IAkt>().Property(x => x.Id).ToColumn("ANr");
            // Sachbearbeiter is stored in column SB in Akten, Termin and LeistungSB alike.
            modelDescriptionBuilder.Type<IAkt>().Property(x => x.Rechtsanwalt).ToColumn("RA");
            modelDescriptionBuilder.Type<IAkt>().Property(x => x.Sachbearbeiter).ToColumn("SB");

            // Namen holds IPerson. The back reference registered next ties each element of
            // Beteiligte back through its Person property.
            modelDescriptionBuilder.Type<IPerson>().ToTable("Namen").ToContext<IDatenContext>();
            // Eine Person hat zwei Verweise auf IPersonBeteiligter; die Beteiligten gehören der Person (Owner).
            modelDescriptionBuilder.Type<IPerson>().Property(x => x.Beteiligte).HasBackReference(x => x.Person);

            // The first lambda of the Art conversion below looks up the code for a TerminArt in
            // ValueMappings.TerminArten by key, so it needs Art to have a value. The second lambda
            // scans the entries for the first one whose value equals the stored code and returns
            // its key. If a code appeared twice, the first entry found would win.
            modelDescriptionBuilder.Type<ITermin>().ToTable("Termin").ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<ITermin>().Property(x => x.AktId).ToColumn("ANr");
            modelDescriptionBuilder.Type<ITermin>().Property(x => x.Sachbearbeiter).ToColumn("SB");
            // Die Terminart steht als Kürzel in der Datenbank.
            modelDescriptionBuilder.Type<ITermin>().Property(x => x.Art).HasConversion(
                x => ValueMappings.TerminArten[x.Value],
                x => ValueMappings.TerminArten.First(y => y.Value == x).Key);

            // DmsElementId is stored in column DMSElement, which is also the name of the
            // IDmsElement table mapped next.
            modelDescriptionBuilder.Type<IDokument>().ToTable("Dokument").ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IDokument>().Property(x => x.AktId).ToColumn("ANr");
            modelDescriptionBuilder.Type<IDokument>().Property(x => x.DmsElementId).ToColumn("DMSElement");

            modelDescriptionBuilder.Type<IDmsElement>().ToTable("DMSElement").ToContext<IDatenContext>();

            modelDescriptionBuilder.Type<IOffenerPosten>().ToTable("OffenePosten").ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IOffenerPosten>().Property(x => x.AktId).ToColumn("ANr");

            modelDescriptionBuilder.Type<ILeistung>().ToTable("Leistung").ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<ILeistung>().Property(x => x.AktId).ToColumn("ANr");

            // ILeistungSachbearbeiter rows live in LeistungSB; of their properties, only
            // Sachbearbeiter gets a column name here (SB).
            modelDescriptionBuilder.Type<ILeistungSachbearbeiter>().ToTable("LeistungSB").ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<ILeistungSachbearbeiter>().Property(x => x.Sachbearbeiter).ToColumn("SB");

            modelDescriptionBuilder.Type<IBetreibung>().ToTable("Betreibungen").ToContext<IDatenContext>();

            modelDescriptionBuilder.Type<IAktBeteiligter>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IAktFreiesFeld>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IAktZusatz>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IDmsSettings>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IDokumentZusatz>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IForderung>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IHistory>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IIdent>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<ILeistungBarauslage>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<ILetzteAktenkuerzel>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<ILetzteLeistungskuerzel>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IPersonBankverbindung>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IPersonBeteiligter>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IPersonFreiesFeld>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IPersonKontakt>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IPersonSchlagwort>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<ITerminDokument>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<ITitel>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IVersionDaten>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IVorerfassteBarauslagen>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IVorerfassteLeistung>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IVorerfassteLeistungFilter>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IVorerfassteLeistungZeit>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IVorerfassteRechnung>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IZahlung>().ToContext<IDatenContext>();
            modelDescriptionBuilder.Type<IZusatz>().ToContext<IDatenContext>();
        }
    }
}
