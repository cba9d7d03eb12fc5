/*
 * Registers on a ModelDescriptionBuilder how the business-model interfaces map to database tables,
 * columns, contexts, default values, indexes and relations. MapEvvovioTypes is the public entry
 * point. It checks the builder, then runs the Daten, Tabellen and Mail mapping helpers in that
 * order, and finally sets builder-wide default column types for DateTime and decimal. Each helper
 * fetches a type's configuration again through Type<T>() and chains ToTable, ToContext, Property,
 * ToColumn and HasDefaultValue calls on it. All resulting state lives in the builder passed in, so
 * the class itself holds nothing between calls.
 */
using Evvovio.CodeGeneration;
using Evvovio.Core;

namespace Evvovio.BusinessModel.Extensions
{
    /// <summary>
    /// Erweiterungsmethoden für den ModelDescriptionBuilder
    /// </summary>
    public static partial class ModelDescriptionBuilderExtensionMethods
    {
        /// <summary>
        /// Mappt die Typen, die in Evvovio.Bussinessmodel enthalten sind
        /// </summary>
        public static void MapEvvovioTypes(this ModelDescriptionBuilder modelDescriptionBuilder)
        {
            // Guards the builder argument before any of the three mapping helpers below receives
            // and uses it.
            ArgumentGuard.ThrowIfNull(modelDescriptionBuilder, nameof(modelDescriptionBuilder));
            // The three helpers all receive the same builder instance, so their registrations
            // accumulate in one model description.
            MapDatenTypes(modelDescriptionBuilder);
            MapTabellenTypes(modelDescriptionBuilder);
            MapMailTypes(modelDescriptionBuilder);
            // Unlike HasColumnType, which is applied per property (as for Schlagwort further
            // down), these calls set a column type for a CLR type as a whole: System.DateTime gets
            // "datetime" and decimal gets "money".
            modelDescriptionBuilder.DefaultColumnTypeFor<System.DateTime>("datetime");
            modelDescriptionBuilder.DefaultColumnTypeFor<decimal>("money");
        }       

        /// <summary>
        /// Every type configured in this method is placed in ITabellenContext. Table and column
        /// names are passed verbatim, including spaces, hyphens and umlauts, so they must match the
        /// database exactly. Properties that only receive HasDefaultValue get no explicit column
        /// name here.
        /// </summary>
        private static void MapTabellenTypes(ModelDescriptionBuilder modelDescriptionBuilder)
        {
            modelDescriptionBuilder.Type<IStundensatzGruppenMitglieder>().ToTable("StdSatzGrpMitglieder").ToContext<ITabellenContext>();
            // The key property Id is mapped per table to whatever the key column is called there;
            // across this method that is "Zähler", "ID", "ACEID" or "GruppenNr".
            modelDescriptionBuilder.Type<IStundensatzGruppenMitglieder>().Property(x => x.Id).ToColumn("Zähler");
            modelDescriptionBuilder.Type<IStundensatzGruppenMitglieder>().Property(x => x.Sachbearbeiter).ToColumn("SB");
            // GruppenNr gets only a default of the int literal 0 and no ToColumn call.
            modelDescriptionBuilder.Type<IStundensatzGruppenMitglieder>().Property(x => x.GruppenNr).HasDefaultValue(0);

            modelDescriptionBuilder.Type<IInternational>().ToTable("International").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IInternational>().Property(x => x.Id).ToColumn("ID");
            // ToColumn and HasDefaultValue are chained on the same property configuration, so
            // column PCT both gets its name and defaults to false.
            modelDescriptionBuilder.Type<IInternational>().Property(x => x.PatentCooperationTreaty).ToColumn("PCT").HasDefaultValue(false);
            modelDescriptionBuilder.Type<IInternational>().Property(x => x.Kürzel).ToColumn("Int");
            modelDescriptionBuilder.Type<IInternational>().Property(x => x.Name).ToColumn("Staat");
            modelDescriptionBuilder.Type<IInternational>().Property(x => x.NameEnglisch).ToColumn("Staat1");
            modelDescriptionBuilder.Type<IInternational>().Property(x => x.Iso).ToColumn("ISO");
            modelDescriptionBuilder.Type<IInternational>().Property(x => x.Iso2).ToColumn("ISO2");

            // The table name contains a space ("Liste Kürzel") and is handed to the builder
            // unchanged.
            modelDescriptionBuilder.Type<IKürzel>().ToTable("Liste Kürzel").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IKürzel>().Property(x => x.Id).ToColumn("ID");
            // The numbered suffixes follow a per-table pattern: in this table Text1/Kurz1 hold the
            // English texts and Text2/Kurz2 the Croatian ones.
            modelDescriptionBuilder.Type<IKürzel>().Property(x => x.TextEnglisch).ToColumn("Text1");
            modelDescriptionBuilder.Type<IKürzel>().Property(x => x.KurzEnglisch).ToColumn("Kurz1");
            modelDescriptionBuilder.Type<IKürzel>().Property(x => x.TextKroatisch).ToColumn("Text2");
            modelDescriptionBuilder.Type<IKürzel>().Property(x => x.KurzKroatisch).ToColumn("Kurz2");

            modelDescriptionBuilder.Type<IListeBarauslagen>().ToTable("Liste Barauslagen").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IListeBarauslagen>().Property(x => x.Id).ToColumn("Zähler");
            modelDescriptionBuilder.Type<IListeBarauslagen>().Property(x => x.BarauslagenKürzel).ToColumn("Kürzel");
            modelDescriptionBuilder.Type<IListeBarauslagen>().Property(x => x.BarauslagenBeschreibung).ToColumn("Text");
            modelDescriptionBuilder.Type<IListeBarauslagen>().Property(x => x.UStSatz).ToColumn("USt");
            modelDescriptionBuilder.Type<IListeBarauslagen>().Property(x => x.IstGerichtlichAnsprechbar).ToColumn("gerichtlich");
            modelDescriptionBuilder.Type<IListeBarauslagen>().Property(x => x.IstDurchlaufer).ToColumn("Durchlaufer");
            modelDescriptionBuilder.Type<IListeBarauslagen>().Property(x => x.ÜbersetzungEnglisch).ToColumn("Text1");
            // Betrag defaults to decimal zero; since it is a decimal, the builder-wide "money"
            // default from MapEvvovioTypes covers its column type too.
            modelDescriptionBuilder.Type<IListeBarauslagen>().Property(x => x.Betrag).HasDefaultValue(System.Decimal.Zero);

            modelDescriptionBuilder.Type<ILeistungAuswahl>().ToTable("Liste L Auswahl").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.Id).ToColumn("ID");
            // The German and English invoice texts sit in columns whose names differ in spelling
            // ("TextKostenote" versus "TextKostennote2"); both strings must be kept exactly as
            // written.
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.HonorarnoteText).ToColumn("TextKostenote");
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.HonorarnoteTextEnglisch).ToColumn("TextKostennote2");
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.VorgeschlageneZeitHHMM).ToColumn("HHMM");
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.AnzeigenInQuickliste).ToColumn("QuickListe");
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.IstInsolvenzcheck).ToColumn("Insolvenzcheck");
            // Among the Quickliste flags, only the Outlook one gets an explicit default here
            // (false).
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.AnzeigenInQuicklisteOutlook).ToColumn("QuickListeOutlook").HasDefaultValue(false);
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.Frist1InTagen).ToColumn("Frist1");
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.Frist2InTagen).ToColumn("Frist2");
            // Folge1 and Folge2 are mapped only as plain columns; no relation to another leistung
            // is declared for them here.
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.FolgeLeistung1).ToColumn("Folge1");
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.FolgeLeistung2).ToColumn("Folge2");
            modelDescriptionBuilder.Type<ILeistungAuswahl>().Property(x => x.LeistungVerdienstVerrechnung).ToColumn("LKürzel");

            // ToContext is called before ToTable here, while most types use the reverse order.
            // Both calls configure the same type entry.
            modelDescriptionBuilder.Type<ILeistungBerechnung>().ToContext<ITabellenContext>().ToTable("Liste L");
            modelDescriptionBuilder.Type<ILeistungBerechnung>().Property(x => x.Id).ToColumn("ID");
            modelDescriptionBuilder.Type<ILeistungBerechnung>().Property(x => x.GültigAb).ToColumn("Datum");
            // The property names do not match the column names here: Bemessung is stored in
            // "Streitwert" and Verdienst in "Betrag".
            modelDescriptionBuilder.Type<ILeistungBerechnung>().Property(x => x.Bemessung).ToColumn("Streitwert");
            modelDescriptionBuilder.Type<ILeistungBerechnung>().Property(x => x.Verdienst).ToColumn("Betrag");
            modelDescriptionBuilder.Type<ILeistungBerechnung>().Property(x => x.Stundenkennzeichen).ToColumn("StdKz");
            modelDescriptionBuilder.Type<ILeistungBerechnung>().Property(x => x.Einheitssatzkennzeichen).ToColumn("EsKz");
            modelDescriptionBuilder.Type<ILeistungBerechnung>().Property(x => x.EinheitssatzVorschlag).ToColumn("EsKzVorschlag");

            modelDescriptionBuilder.Type<ILeistungAuswahlSprache>().ToTable("ListeLAuswahlLang").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<ILeistungAuswahlSprache>().Property(x => x.Id).ToColumn("Zähler");
            modelDescriptionBuilder.Type<ILeistungAuswahlSprache>().Property(x => x.HonorarText).ToColumn("HonText");
            modelDescriptionBuilder.Type<ILeistungAuswahlSprache>().Property(x => x.Kürzel).ToColumn("Kürzel");
            // Sprache gets only an int default of 0 and keeps no explicit column name.
            modelDescriptionBuilder.Type<ILeistungAuswahlSprache>().Property(x => x.Sprache).HasDefaultValue(0);

            modelDescriptionBuilder.Type<INormal>().ToTable("Liste Normal").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<INormal>().Property(x => x.Id).ToColumn("ID");

            modelDescriptionBuilder.Type<ISachbearbeiter>().ToTable("Sachbearbeiter").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.Id).ToColumn("ID");
            // The cast makes the default literal a short rather than an int, just as the byte cast
            // does for Recht below. Only the interval default is cast; the count of active logins
            // at "Aktiv" uses a plain int 0.
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.KennwortGültigkeitsdauerInTagen).ToColumn("KWIntervall").HasDefaultValue((short)0);
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.KennwortAblaufdatum).ToColumn("KWAblaufDatum");
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.AnzahlAktiverAnmeldungen).ToColumn("Aktiv").HasDefaultValue(0);
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.Gruppenzuordnung).ToColumn("GruppenKz");
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.BerechtigteRaKurzbezeichnungen).ToColumn("RA");
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.BerechtigteSchriftsatztypen).ToColumn("ErvTyp");
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.InfoAnErvGericht).ToColumn("GInfo");
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.IstInaktiv).ToColumn("InAktiv");
            // The short code Kürzel lives in column "SB". The same column name is used by the
            // member, group, security-entry, Vorgaben and Schlagwort tables, whose
            // Sachbearbeiter-related properties all point at this code.
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.Kürzel).ToColumn("SB");
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.Terminalnummer).ToColumn("TNr");
            // Declares an index over the single column TNr, passing null as the second argument
            // and false as the third, whereas the Schlagwort index below passes true.
            modelDescriptionBuilder.Type<ISachbearbeiter>().HasIndex(x => x.Terminalnummer, null, false);
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.Recht).HasDefaultValue((byte)0);
            // Pairs the Schlagwörter collection with the Sachbearbeiter navigation on
            // ISachbearbeiterSchlagwort, so both sides describe one relation.
            modelDescriptionBuilder.Type<ISachbearbeiter>().Property(x => x.Schlagwörter).HasBackReference(x => x.Sachbearbeiter);

            modelDescriptionBuilder.Type<ISachbearbeiterSchlagwort>().ToTable("SBSchlagwort").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<ISachbearbeiterSchlagwort>().Property(x => x.SachbearbeiterKürzel).ToColumn("SB");
            // This is the only property in the file given an explicit column type, nvarchar(50),
            // rather than relying on a builder-wide default.
            modelDescriptionBuilder.Type<ISachbearbeiterSchlagwort>().Property(x => x.Schlagwort).HasColumnType("nvarchar(50)");
            // The join uses the short codes rather than the Id: SachbearbeiterKürzel (column "SB"
            // here) is matched against ISachbearbeiter.Kürzel (column "SB" there). Together with
            // HasBackReference above, this links a keyword row to its Sachbearbeiter.
            modelDescriptionBuilder.Type<ISachbearbeiterSchlagwort>().Property(x => x.Sachbearbeiter).HasAlternateForeignKey(x => x.SachbearbeiterKürzel, p => p.Kürzel);
            // The anonymous type lists the three properties of a composite index on
            // SachbearbeiterKürzel, Schlagwort and Feldname, with true as the third argument.
            modelDescriptionBuilder.Type<ISachbearbeiterSchlagwort>().HasIndex(x => new
            {
                x.SachbearbeiterKürzel,
                x.Schlagwort,
                x.Feldname
            }, null, true);

            modelDescriptionBuilder.Type<ISachbearbeiterGruppe>().ToTable("Gruppen").ToContext<ITabellenContext>();
            // In this table the key itself is the group number, stored as "GruppenNr". The member
            // table below and the security entries store a group under the same column name.
            modelDescriptionBuilder.Type<ISachbearbeiterGruppe>().Property(x => x.Id).ToColumn("GruppenNr");
            modelDescriptionBuilder.Type<ISachbearbeiterGruppe>().Property(x => x.Name).ToColumn("GruppenName");
            modelDescriptionBuilder.Type<ISachbearbeiterGruppe>().Property(x => x.Name1).ToColumn("GruppenName1");
            modelDescriptionBuilder.Type<ISachbearbeiterGruppe>().Property(x => x.IstSystemGruppe).ToColumn("Systemgruppe");

            modelDescriptionBuilder.Type<ISachbearbeiterGruppenMitglied>().ToTable("GruppenMitglieder").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<ISachbearbeiterGruppenMitglied>().Property(x => x.Id).ToColumn("Zähler");
            // Gruppe and Sachbearbeiter are mapped to plain columns only; no foreign key or back
            // reference is declared for them, unlike the Schlagwort relation.
            modelDescriptionBuilder.Type<ISachbearbeiterGruppenMitglied>().Property(x => x.Gruppe).ToColumn("GruppenNr");
            modelDescriptionBuilder.Type<ISachbearbeiterGruppenMitglied>().Property(x => x.Sachbearbeiter).ToColumn("SB");

            modelDescriptionBuilder.Type<ISachbearbeiterZusatz>().ToTable("SBZusatz").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<ISachbearbeiterZusatz>().Property(x => x.Id).ToColumn("ID");
            modelDescriptionBuilder.Type<ISachbearbeiterZusatz>().Property(x => x.Sachbearbeiter).ToColumn("SB");

            // The security tables share column names: SecBereiche.ID is referenced as "ACLID" in
            // both SecRechte and SecRechteEntries, and a right is identified by "ACRID" in both of
            // those tables.
            modelDescriptionBuilder.Type<ISecurityBereich>().ToTable("SecBereiche").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<ISecurityBereich>().Property(x => x.Id).ToColumn("ID");
            modelDescriptionBuilder.Type<ISecurityBereich>().Property(x => x.BezeichnungEnglisch).ToColumn("Bezeichnung1");

            modelDescriptionBuilder.Type<ISecurityRecht>().ToTable("SecRechte").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<ISecurityRecht>().Property(x => x.Id).ToColumn("ID");
            modelDescriptionBuilder.Type<ISecurityRecht>().Property(x => x.RechtId).ToColumn("ACRID");
            modelDescriptionBuilder.Type<ISecurityRecht>().Property(x => x.SecurityBereichId).ToColumn("ACLID");
            modelDescriptionBuilder.Type<ISecurityRecht>().Property(x => x.BezeichnungDeutsch).ToColumn("Bezeichnung");
            modelDescriptionBuilder.Type<ISecurityRecht>().Property(x => x.BezeichnungEnglisch).ToColumn("Bezeichnung1");
            modelDescriptionBuilder.Type<ISecurityRecht>().Property(x => x.ErforderlichFürRecht).ToColumn("ErforderlichFür");
            modelDescriptionBuilder.Type<ISecurityRecht>().Property(x => x.ModuleKürzel).ToColumn("Module");
            modelDescriptionBuilder.Type<ISecurityRecht>().Property(x => x.Dms).ToColumn("DMS");

            modelDescriptionBuilder.Type<ISecurityRechtEntry>().ToTable("SecRechteEntries").ToContext<ITabellenContext>();
            // Entries use "ACEID" as their key column, and each entry names either a
            // Sachbearbeiter ("SB") or a group ("GruppenNr") together with a right ("ACRID").
            modelDescriptionBuilder.Type<ISecurityRechtEntry>().Property(x => x.Id).ToColumn("ACEID");
            modelDescriptionBuilder.Type<ISecurityRechtEntry>().Property(x => x.SecurityBereichId).ToColumn("ACLID");
            modelDescriptionBuilder.Type<ISecurityRechtEntry>().Property(x => x.Sachbearbeiter).ToColumn("SB");
            modelDescriptionBuilder.Type<ISecurityRechtEntry>().Property(x => x.GruppeId).ToColumn("GruppenNr");
            modelDescriptionBuilder.Type<ISecurityRechtEntry>().Property(x => x.Recht).ToColumn("ACRID");
            // Both permission flags default to false, so a new entry neither grants nor denies
            // until one is set.
            modelDescriptionBuilder.Type<ISecurityRechtEntry>().Property(x => x.Zulassen).HasDefaultValue(false);
            modelDescriptionBuilder.Type<ISecurityRechtEntry>().Property(x => x.Verweigern).HasDefaultValue(false);

            modelDescriptionBuilder.Type<IStandort>().ToTable("Standort").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IStandort>().Property(x => x.Id).ToColumn("ID");
            // Columns for currency fields are spelled "Waehrung" without an umlaut, while other
            // columns such as "Zähler" and "Kürzel" keep theirs; the strings must stay as written.
            modelDescriptionBuilder.Type<IStandort>().Property(x => x.Währung).ToColumn("Waehrung");
            modelDescriptionBuilder.Type<IStandort>().Property(x => x.Name).ToColumn("Standort");

            // The hourly-rate table name contains a hyphen ("Liste-STUN").
            modelDescriptionBuilder.Type<IStundensatz>().ToTable("Liste-STUN").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IStundensatz>().Property(x => x.Id).ToColumn("Zähler");            
            // Akt, Klient and GruppenNr all default to 0, so a rate row can be stored without
            // naming all three.
            modelDescriptionBuilder.Type<IStundensatz>().Property(x => x.AktId).ToColumn("Akt").HasDefaultValue(0);
            modelDescriptionBuilder.Type<IStundensatz>().Property(x => x.KlientId).ToColumn("Klient").HasDefaultValue(0);
            modelDescriptionBuilder.Type<IStundensatz>().Property(x => x.GruppenNummer).ToColumn("GruppenNr").HasDefaultValue(0);
            modelDescriptionBuilder.Type<IStundensatz>().Property(x => x.Sachbearbeiter).ToColumn("Kürzel");
            modelDescriptionBuilder.Type<IStundensatz>().Property(x => x.StundensatzBetrag).ToColumn("Stundensatz");
            modelDescriptionBuilder.Type<IStundensatz>().Property(x => x.Währung).ToColumn("Waehrung");
            // Verrechenbar is the only boolean in this file with a default of true; every other
            // boolean default here is false.
            modelDescriptionBuilder.Type<IStundensatz>().Property(x => x.IstVerrechenbar).ToColumn("Verrechenbar").HasDefaultValue(true);

            modelDescriptionBuilder.Type<IStundensatzGruppenMitglieder>().ToTable("StdSatzGrpMitglieder").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IStundensatzGruppenMitglieder>().Property(x => x.Id).ToColumn("Zähler");
            modelDescriptionBuilder.Type<IStundensatzGruppenMitglieder>().Property(x => x.Sachbearbeiter).ToColumn("SB");

            // The tariff columns describe a stepped scale: Streit is the upper bound, Betrag the
            // earning, and the remaining columns are mapped to Ueber, Steig, Prom and Weit
            // according to the property names given.
            modelDescriptionBuilder.Type<ITarif>().ToContext<ITabellenContext>().ToTable("Liste T");
            modelDescriptionBuilder.Type<ITarif>().Property(x => x.Id).ToColumn("ID");
            modelDescriptionBuilder.Type<ITarif>().Property(x => x.TarifKürzel).ToColumn("Tarif");
            modelDescriptionBuilder.Type<ITarif>().Property(x => x.GültigAb).ToColumn("Datum");
            modelDescriptionBuilder.Type<ITarif>().Property(x => x.BisBemessung).ToColumn("Streit");
            modelDescriptionBuilder.Type<ITarif>().Property(x => x.Verdienst).ToColumn("Betrag");
            modelDescriptionBuilder.Type<ITarif>().Property(x => x.SteigerungAbBemessung).ToColumn("Ueber");
            modelDescriptionBuilder.Type<ITarif>().Property(x => x.SteigerungProIntervall).ToColumn("Steig");
            modelDescriptionBuilder.Type<ITarif>().Property(x => x.SteigerungInPromille).ToColumn("Prom");
            modelDescriptionBuilder.Type<ITarif>().Property(x => x.SteigerungsIntervall).ToColumn("Weit");

            modelDescriptionBuilder.Type<IVersionTabellen>().ToTable("Version").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IVersionTabellen>().Property(x => x.Id).ToColumn("ID");
            // The default is an enum member, Locale.Österreich, rather than a numeric literal.
            modelDescriptionBuilder.Type<IVersionTabellen>().Property(x => x.Locale).HasDefaultValue(Locale.Österreich);

            modelDescriptionBuilder.Type<IVorgabe>().ToTable("Vorgaben").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IVorgabe>().Property(x => x.Id).ToColumn("ID");
            modelDescriptionBuilder.Type<IVorgabe>().Property(x => x.Wert).ToColumn("Ini");
            modelDescriptionBuilder.Type<IVorgabe>().Property(x => x.Sachbearbeiter).ToColumn("SB");
            modelDescriptionBuilder.Type<IVorgabe>().Property(x => x.Art).ToColumn("Art");

            modelDescriptionBuilder.Type<IWährung>().ToTable("Waehrung").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IWährung>().Property(x => x.Id).ToColumn("ID");
            // The table, its code column and the currency properties of Standort and Stundensatz
            // all use the name "Waehrung".
            modelDescriptionBuilder.Type<IWährung>().Property(x => x.WährungKürzel).ToColumn("Waehrung");
            modelDescriptionBuilder.Type<IWährung>().Property(x => x.Währungssymbol).ToColumn("Symbol");
            modelDescriptionBuilder.Type<IWährung>().Property(x => x.IstBasisWährung).ToColumn("BasisWaehrung").HasDefaultValue(false);

            // Only the key column is mapped explicitly for IOption.
            modelDescriptionBuilder.Type<IOption>().ToTable("Option").ToContext<ITabellenContext>();
            modelDescriptionBuilder.Type<IOption>().Property(x => x.Id).ToColumn("ID");
        }

        /// <summary>
        /// Unlike MapTabellenTypes, the type configured here is placed in IMailContext.
        /// </summary>
        private static void MapMailTypes(ModelDescriptionBuilder modelDescriptionBuilder)
        {
            modelDescriptionBuilder.Type<IDataDispatchEntry>().ToTable("DataDispatch").ToContext<IMailContext>();
            modelDescriptionBuilder.Type<IDataDispatchEntry>().Property(x => x.Id).ToColumn("Zähler");
            // ItemParent and ItemZähler both default to 0, and both get explicit column names
            // because their property names differ from the column names.
            modelDescriptionBuilder.Type<IDataDispatchEntry>().Property(x => x.ParentId).ToColumn("ItemParent").HasDefaultValue(0);
            modelDescriptionBuilder.Type<IDataDispatchEntry>().Property(x => x.ItemId).ToColumn("ItemZähler").HasDefaultValue(0);
            // Reason and ItemArt default to enum members, DataDispatcherReason.Change and
            // DataDispatcherItemArt.Akt, and keep no explicit column names.
            modelDescriptionBuilder.Type<IDataDispatchEntry>().Property(x => x.Reason).HasDefaultValue(DataDispatcherReason.Change);
            modelDescriptionBuilder.Type<IDataDispatchEntry>().Property(x => x.ItemArt).HasDefaultValue(DataDispatcherItemArt.Akt);
        }
        
    }
}
