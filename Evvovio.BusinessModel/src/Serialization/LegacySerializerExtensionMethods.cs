/*
 * Configures an ILegacySerializer so that the business interfaces (Akt, Person, Dokument, Termin,
 * Leistung, OffenerPosten and their parts) are written under the short attribute and element names
 * of the legacy format. Most properties get a plain name mapping, and a few interfaces also get
 * their own element name. Where a name alone is not enough, handlers take over: the free-field
 * collections of IAkt and IPerson share BuildFreieFelderXElement, the Termin kind is translated
 * through a lookup table, the Person reference of an open item is suppressed, and two compressed
 * byte fields are decoded into nested XML by AddBlobElement.
 */
using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Evvovio.Core;
using Evvovio.Legacy;
using Evvovio.Legacy.Compression;

namespace Evvovio.BusinessModel.Serialization
{
    /// <summary>
    /// Static holder for the extension method and its two private helpers; it keeps no state, so
    /// everything it configures lives in the serializer instance passed in.
    /// </summary>
    public static class LegacySerializerExtensionMethods
    {
        /// <summary>
        /// Registers every mapping and handler on the given serializer in one pass, grouped by
        /// interface. The calls are independent of one another, so a new property mapping can be
        /// added to its group without touching the others; the legacy names themselves must match
        /// the existing format exactly, including case and umlauts.
        /// </summary>
        public static void MapEvvovioTypes(this ILegacySerializer legacySerializer)
        {
            // The guard runs before any registration, so a null argument leaves nothing
            // half-configured.
            ArgumentGuard.ThrowIfNull(legacySerializer, nameof(legacySerializer));

            // Adresse
            legacySerializer.RegisterPropertyMapping<IAdresse>(x => x.Straße, "Straße");
            legacySerializer.RegisterPropertyMapping<IAdresse>(x => x.Plz , "Plz");
            legacySerializer.RegisterPropertyMapping<IAdresse>(x => x.Ort , "Ort");
            // The country code does not keep its own name and is written under the short name
            // "Int".
            legacySerializer.RegisterPropertyMapping<IAdresse>(x => x.LänderKürzel, "Int");

            // Akt
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Id, "ANr");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Sachbearbeiter, "SB");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Rechtsanwalt, "RA");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Anlagedatum, "AnlagDat");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.ErledigtDatum, "ErledDat");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.FristDatum, "FristDat");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.StreitgenossenzuschlagInProzent, "StreitGen");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.ProzessArt, "AktivPassiv");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Überweisungstext, "TxtÜberweisung");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.KontovorschlagFürÜberweisung, "KtoÜberweisung");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.StatusÄnderungsdatum, "Statusgeändert");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Geschäftszahl, "GZ");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.BemessungRatFürLeistungserfassung, "BemessungRat");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Gericht1, "Gericht1");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Klient1, "Klient1");
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Gegner1, "Gegner1");
            // The participant collection of a case is written under "AktBeteiligte", which differs
            // from the "PersonBeteiligte" name used for the person-side collection further down.
            legacySerializer.RegisterPropertyMapping<IAkt>(x => x.Beteiligte, "AktBeteiligte");

            // Akt - Freie Felder
            legacySerializer.RegisterEnumerablePropertyHandler<IAkt>(x => x.FreieFelder, BuildFreieFelderXElement);

            // AktBeteiligter
            legacySerializer.RegisterPropertyMapping<IAktBeteiligter>(x => x.IstNebenintervenient, "NebenIntervenient");
            legacySerializer.RegisterPropertyMapping<IAktBeteiligter>(x => x.Vertreter, "Vertreter");
            // The person reference is written under "NNr", the same name IPerson.Id uses, so a
            // participant record carries the number of the person it points to.
            legacySerializer.RegisterPropertyMapping<IAktBeteiligter>(x => x.Person, "NNr");
            // "Zähler" is reused as the Id name across several interfaces (participants, free
            // fields, bank details, contacts, documents, appointments, services, open items), so
            // the name alone does not tell which kind of record an id belongs to.
            legacySerializer.RegisterPropertyMapping<IAktBeteiligter>(x => x.Id, "Zähler");
            legacySerializer.RegisterPropertyMapping<IAktBeteiligter>(x => x.Akt, "Anr");

            // AktBetreibung
            legacySerializer.RegisterPropertyMapping<IAktBetreibung>(x => x.GerichtsgebührenArt, "GerGebBef");
            legacySerializer.RegisterPropertyMapping<IAktBetreibung>(x => x.IstRäumungUndForderung, "IstRäumUndFord");
            legacySerializer.RegisterPropertyMapping<IAktBetreibung>(x => x.BemessungRAT, "RäumRAT");
            legacySerializer.RegisterPropertyMapping<IAktBetreibung>(x => x.RäumungObjekt, "RäumObjekt");
            legacySerializer.RegisterPropertyMapping<IAktBetreibung>(x => x.BemessungGGG, "BemessungGGG");
            legacySerializer.RegisterPropertyMapping<IAktBetreibung>(x => x.IstRäumung, "IstRäumung");
            legacySerializer.RegisterPropertyMapping<IAktBetreibung>(x => x.RatenBetrag, "RatenBetrag");

            //AktFelder
            legacySerializer.RegisterPropertyMapping<IAktFelder>(x => x.FreiesFeld1, "Feld1");
            legacySerializer.RegisterPropertyMapping<IAktFelder>(x => x.FreiesFeld2, "Feld2");
            legacySerializer.RegisterPropertyMapping<IAktFelder>(x => x.FreiesFeld3, "Feld3");
            legacySerializer.RegisterPropertyMapping<IAktFelder>(x => x.FreiesFeld4, "Feld4");
            legacySerializer.RegisterPropertyMapping<IAktFelder>(x => x.FreiesFeld5, "Feld5");

            //AktFreiesFeld
            legacySerializer.RegisterPropertyMapping<IAktFreiesFeld>(x => x.Id, "Zähler");
            legacySerializer.RegisterPropertyMapping<IAktFreiesFeld>(x => x.Akt, "Anr");

            // AktFreieKennzeichen
            legacySerializer.RegisterPropertyMapping<IAktFreieKennzeichen>(x => x.Kennzeichen1, "KZ1");
            legacySerializer.RegisterPropertyMapping<IAktFreieKennzeichen>(x => x.Kennzeichen2, "KZ2");
            legacySerializer.RegisterPropertyMapping<IAktFreieKennzeichen>(x => x.Kennzeichen3, "KZ3");
            legacySerializer.RegisterPropertyMapping<IAktFreieKennzeichen>(x => x.Kennzeichen4, "KZ4");
            legacySerializer.RegisterPropertyMapping<IAktFreieKennzeichen>(x => x.Kennzeichen5, "KZ5");
            legacySerializer.RegisterPropertyMapping<IAktFreieKennzeichen>(x => x.Kennzeichen6, "KZ6");
            legacySerializer.RegisterPropertyMapping<IAktFreieKennzeichen>(x => x.Kennzeichen7, "KZ7");
            legacySerializer.RegisterPropertyMapping<IAktFreieKennzeichen>(x => x.Kennzeichen8, "KZ8");
            legacySerializer.RegisterPropertyMapping<IAktFreieKennzeichen>(x => x.Kennzeichen9, "KZ9");

            // AktVerrechnung
            legacySerializer.RegisterPropertyMapping<IAktVerrechnung>(x => x.Abrechnungsart, "ArtAbrechnung");
            legacySerializer.RegisterPropertyMapping<IAktVerrechnung>(x => x.Abrechnungsperiode, "Periode");
            legacySerializer.RegisterPropertyMapping<IAktVerrechnung>(x => x.PauschaleVerdienst, "PauVer");
            legacySerializer.RegisterPropertyMapping<IAktVerrechnung>(x => x.PauschaleVerdienstInklBarauslagen, "PauVerBar");
            legacySerializer.RegisterPropertyMapping<IAktVerrechnung>(x => x.PauschaleVerdienstInklBarauslagenUst, "PauVerBarUst");
            legacySerializer.RegisterPropertyMapping<IAktVerrechnung>(x => x.UstSatz, "UstSatz");
            legacySerializer.RegisterPropertyMapping<IAktVerrechnung>(x => x.Sprache, "Sprache");
            legacySerializer.RegisterPropertyMapping<IAktVerrechnung>(x => x.Nachlass, "Nachlass");
            legacySerializer.RegisterPropertyMapping<IAktVerrechnung>(x => x.IstUstFrei, "IstUstFrei");

            //BearbeitungsInfo
            legacySerializer.RegisterPropertyMapping<IBearbeitungsInfo>(x => x.ErstelltAm, "NewDate");
            legacySerializer.RegisterPropertyMapping<IBearbeitungsInfo>(x => x.ErstelltVon, "NewSB");
            legacySerializer.RegisterPropertyMapping<IBearbeitungsInfo>(x => x.BearbeitetAm, "ModDate");
            legacySerializer.RegisterPropertyMapping<IBearbeitungsInfo>(x => x.BearbeitetVon, "ModSB");

            // Person
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.Id, "NNr");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.IstFirma, "FirmaJN");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.Geburtsdatum, "Geboren");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.Sterbedatum, "Gestorben");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.Insolvenzeröffnungsdatum, "Insolvent");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.Entmündigungsdatum, "Entmündigt");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.HatUpdateSperre, "UpdateSperre");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.HonorarMahnungsfristStufe1, "Mahn1");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.HonorarMahnungsfristStufe2, "Mahn2");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.HonorarMahnungsfristStufe3, "Mahn3");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.KontonummerFürBuchhaltung, "BHKonto");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.NachgestellterTitel, "TitelNach");
            // The letter address is written under "Adresse", and its own parts use the IAdresse
            // names registered at the top.
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.AdresseFürBriefanschrift, "Adresse");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.Sozialversicherungsnummer, "SVNr");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.Firmenbuchnummer, "FBNr");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.Beteiligte, "PersonBeteiligte");
            // Contacts and bank details are written as collections named "Telefone" and "Banken";
            // their items take the element names "Telefon" and "Bank" from the type mappings
            // below.
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.Kontakte, "Telefone");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.BankVerbindungen, "Banken");
            legacySerializer.RegisterPropertyMapping<IPerson>(x => x.ReferenzHonorarvereinbarungMutterkonzern, "HnvReferenz");

            // Person - Freie Felder
            legacySerializer.RegisterEnumerablePropertyHandler<IPerson>(x => x.FreieFelder, BuildFreieFelderXElement);

            // PersonBankverbindung
            legacySerializer.RegisterTypeMapping<IPersonBankverbindung>("Bank");
            // The element for a bank detail is already named "Bank", so its Bank property is
            // written as "Bank1" to keep the two names apart.
            legacySerializer.RegisterPropertyMapping<IPersonBankverbindung>(x => x.Person, "NNr");
            legacySerializer.RegisterPropertyMapping<IPersonBankverbindung>(x => x.Id, "Zähler");
            legacySerializer.RegisterPropertyMapping<IPersonBankverbindung>(x => x.Bank, "Bank1");

            // PersonKontakt
            legacySerializer.RegisterTypeMapping<IPersonKontakt>("Telefon");
            legacySerializer.RegisterPropertyMapping<IPersonKontakt>(x => x.Person, "NNr");
            legacySerializer.RegisterPropertyMapping<IPersonKontakt>(x => x.Id, "Zähler");
            // The phone number or address text is written as "Telefon", the same string that names
            // the contact element itself.
            legacySerializer.RegisterPropertyMapping<IPersonKontakt>(x => x.TelefonnummerOderAdresse, "Telefon");

            // PersonBeteiligter
            legacySerializer.RegisterPropertyMapping<IPersonBeteiligter>(x => x.Id, "Zähler");
            // A person-to-person link writes its two ends as "NNr1" (the owning person) and "NNr2"
            // (the linked person).
            legacySerializer.RegisterPropertyMapping<IPersonBeteiligter>(x => x.Person, "NNr1");
            legacySerializer.RegisterPropertyMapping<IPersonBeteiligter>(x => x.Beteiligter, "NNr2");

            // PersonFelder
            legacySerializer.RegisterPropertyMapping<IPersonFelder>(x => x.FreiesFeld1, "Feld1");
            legacySerializer.RegisterPropertyMapping<IPersonFelder>(x => x.FreiesFeld2, "Feld2");
            legacySerializer.RegisterPropertyMapping<IPersonFelder>(x => x.FreiesFeld3, "Feld3");
            legacySerializer.RegisterPropertyMapping<IPersonFelder>(x => x.FreiesFeld4, "Feld4");
            legacySerializer.RegisterPropertyMapping<IPersonFelder>(x => x.FreiesFeld5, "Feld5");

            // PersonFreiesFeld
            legacySerializer.RegisterPropertyMapping<IPersonFreiesFeld>(x => x.Person, "NNr");

            // PersonFreieKennzeichen
            legacySerializer.RegisterPropertyMapping<IPersonFreieKennzeichen>(x => x.Kennzeichen1, "KZ1");
            legacySerializer.RegisterPropertyMapping<IPersonFreieKennzeichen>(x => x.Kennzeichen2, "KZ2");
            legacySerializer.RegisterPropertyMapping<IPersonFreieKennzeichen>(x => x.Kennzeichen3, "KZ3");
            legacySerializer.RegisterPropertyMapping<IPersonFreieKennzeichen>(x => x.Kennzeichen4, "KZ4");
            legacySerializer.RegisterPropertyMapping<IPersonFreieKennzeichen>(x => x.Kennzeichen5, "KZ5");
            legacySerializer.RegisterPropertyMapping<IPersonFreieKennzeichen>(x => x.Kennzeichen6, "KZ6");
            legacySerializer.RegisterPropertyMapping<IPersonFreieKennzeichen>(x => x.Kennzeichen7, "KZ7");
            legacySerializer.RegisterPropertyMapping<IPersonFreieKennzeichen>(x => x.Kennzeichen8, "KZ8");

            // Dokument
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.Id, "Zähler");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.AktId, "ANr");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.ErledigtDatum, "ErledDatum");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.Sachbearbeiter, "SB");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.VonSachbearbeiter, "VonSB");
            // The document's file path goes out as "CombinedPath", a single value rather than
            // separate folder and file parts.
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.Dateipfad, "CombinedPath");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.Beilagennummer, "OnBeilage");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.GemeldetAmDatum, "GemeldetAm");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.AnzahlMailAnhänge, "AttachmentCount");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.AnhangDateiNamen, "AttachmentFileNames");
            // The mail checksum and the file checksum are kept apart as "CheckSum" and
            // "FileCheckSum".
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.MailCheckSumme, "CheckSum");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.DateiCheckSumme, "FileCheckSum");
            legacySerializer.RegisterPropertyMapping<IDokument>(x => x.DmsElementId, "DmsElement");

            // Termin
            legacySerializer.RegisterPropertyMapping<ITermin>(x => x.Id, "Zähler");
            legacySerializer.RegisterPropertyMapping<ITermin>(x => x.AktId, "ANr");
            // Links to other records use the "...Link" suffix ("DokumentLink" here, and "OPLink"
            // and "OPMasterLink" further down), while plain ids of the case use "ANr".
            legacySerializer.RegisterPropertyMapping<ITermin>(x => x.DokumentId, "DokumentLink");
            legacySerializer.RegisterPropertyMapping<ITermin>(x => x.Sachbearbeiter, "SB");
            legacySerializer.RegisterPropertyMapping<ITermin>(x => x.IstErledigt, "Erledigt");
            legacySerializer.RegisterPropertyMapping<ITermin>(x => x.IstGeschützt, "Geschützt");
            legacySerializer.RegisterPropertyMapping<ITermin>(x => x.IstUngelesen, "Ungelesen");
            legacySerializer.RegisterPropertyMapping<ITermin>(x => x.TeilaktPfad, "Pfad");
            // Art gets a value handler instead of a name mapping, because the stored value must be
            // translated into its legacy text before it is written.
            legacySerializer.RegisterValuePropertyHandler<ITermin>(x => x.Art, (PropertyInfo info, object item, XElement element) =>
            {
                // The handler receives the item as object; it is registered for ITermin only, so
                // the cast matches the items it is called for.
                var t = (ITermin) item;
                // A null Art becomes an empty string rather than null, because
                // XElement.SetAttributeValue removes the attribute when given null; this way "Art"
                // is always present, as Art="" when no kind is set.
                var value = t.Art.HasValue ? ValueMappings.TerminArten[t.Art.Value] : string.Empty;
                // The attribute is set on the appointment's own element, under the same name as
                // the property.
                element.SetAttributeValue("Art", value);
            });

            // Leistung
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.Id, "Zähler");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.AktId, "ANr");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.LeistungKurz, "Leistung");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.Honorartext, "Kommentar");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.GerichtId, "Gericht");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.VerbindungsgebührProzentsatz, "VG");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.StreitgenossenzuschlagProzentsatz, "Streitgen");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.ZuschlagProzentsatz, "Zuschlag");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.ISCAntwort, "ISC_Antwort");
            // Title and open-item references are written as plain ids ("TitelZähler", "OPLink"),
            // not as nested elements.
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.TitelId, "TitelZähler");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.DokumentId, "DokumentLink");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.Einheitssatz, "ES");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.OffenerPostenId, "OPLink");
            legacySerializer.RegisterPropertyMapping<ILeistung>(x => x.Sachbearbeiter, "Sachbearbeiters");

            // LeistungBarauslage
            legacySerializer.RegisterTypeMapping<ILeistungBarauslage>("Barauslage");
            legacySerializer.RegisterPropertyMapping<ILeistungBarauslage>(x => x.LeistungId, "Leistung");
            // The outlay's position within its service is written as "BAIndex", and the service it
            // belongs to as "Leistung".
            legacySerializer.RegisterPropertyMapping<ILeistungBarauslage>(x => x.Index, "BAIndex");
            legacySerializer.RegisterPropertyMapping<ILeistungBarauslage>(x => x.UStSatz, "Ust");
            // The local currency symbol and amount are written as "LW" and "LWBetrag", next to the
            // VAT rate under "Ust".
            legacySerializer.RegisterPropertyMapping<ILeistungBarauslage>(x => x.Lokalwährungszeichen, "LW");
            legacySerializer.RegisterPropertyMapping<ILeistungBarauslage>(x => x.Lokalwährungsbetrag, "LWBetrag");

            // LeistungSachbearbeiter
            legacySerializer.RegisterTypeMapping<ILeistungSachbearbeiter>("Sachbearbeiter");
            legacySerializer.RegisterPropertyMapping<ILeistungSachbearbeiter>(x => x.LeistungId, "Leistung");
            legacySerializer.RegisterPropertyMapping<ILeistungSachbearbeiter>(x => x.Sachbearbeiter, "Kurz");
            legacySerializer.RegisterPropertyMapping<ILeistungSachbearbeiter>(x => x.FürSachbearbeiter, "Für");
            // Each clerk entry carries the billable and non-billable time twice: once as
            // "Zeit"/"ZeitNV" and once in minutes as "MinVb"/"MinNV".
            legacySerializer.RegisterPropertyMapping<ILeistungSachbearbeiter>(x => x.ZeitVerrechenbar, "Zeit");
            legacySerializer.RegisterPropertyMapping<ILeistungSachbearbeiter>(x => x.ZeitNichtVerrechenbar, "ZeitNV");
            legacySerializer.RegisterPropertyMapping<ILeistungSachbearbeiter>(x => x.ZeitVerrechenbarInMinuten, "MinVb");
            legacySerializer.RegisterPropertyMapping<ILeistungSachbearbeiter>(x => x.ZeitNichtVerrechenbarInMinuten, "MinNV");

            // OffenerPosten
            legacySerializer.RegisterTypeMapping<IOffenerPosten>("OffPosten");
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.Id, "Zähler");
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.AktId, "ANr");
            // The person of an open item is written only as its id under "Person"; the handler
            // registered further down keeps the Person object itself out of the output.
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.PersonId, "Person");
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.Dokument, "DokumentLink");
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.Rechnungsnummer1, "RechnungsNr1");
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.Rechnungsnummer2, "RechnungsNr2");
            // The link to a master open item is written as "OPMasterLink", so a split item points
            // back to its parent by id.
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.MasterOffenerPosten, "OPMasterLink");
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.TeilaktPfad, "Pfad");
            // These two names use "ae" in place of "ä", unlike most names in this file, and must
            // be written exactly this way.
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.ZielWährung, "ZielWaehrung");
            legacySerializer.RegisterPropertyMapping<IOffenerPosten>(x => x.Fälligkeitsdatum, "Faelligkeitsdatum");

            // Writes nothing for Person and sets doIterate to false, so the referenced person is not
            // serialized as a nested element inside the open item. The person still reaches the
            // output only through the PersonId mapping to "Person".
            legacySerializer.RegisterInterfacePropertyHandler<IOffenerPosten>(x => x.Person, (PropertyInfo info, object item, XElement element, out bool doIterate) =>
            {
                // doIterate is an out parameter and must be set on every path; false here stops
                // the serializer from descending into the referenced person.
                doIterate = false;
                // The element is returned unchanged, with no child added for the person.
                return element;
            });

            // byte[]
            legacySerializer.RegisterValuePropertyHandler<IOffenerPosten>(x => x.Details, (info, item, element) =>
            {
                // Details holds a compressed XML fragment; the handler reads it straight from the
                // item instead of through the PropertyInfo it receives.
                var bytes = ((IOffenerPosten) item).Details;
                // A null or empty array adds nothing, so an item without details gets no child
                // element; any other array is decoded and nested under the item's element.
                if (bytes != null && bytes.Any()) AddBlobElement(bytes, element);
            });

            // Honorare follows the same pattern as Details: skipped when null or empty, otherwise
            // decoded and appended as a child.
            legacySerializer.RegisterValuePropertyHandler<IOffenerPosten>(x => x.Honorare, (info, item, element) =>
            {
                var bytes = ((IOffenerPosten)item).Honorare;
                if (bytes != null && bytes.Any()) AddBlobElement(bytes, element);
            });
        }

        /// <summary>
        /// Turns a compressed blob into an XML child: it decodes the bytes to text with
        /// XCeedCompression, parses that text, and appends the result to the element it was given.
        /// </summary>
        private static void AddBlobElement(byte[] bytes, XElement element)
        {
            // The decoded text must be a single well-formed XML element; otherwise XElement.Parse
            // throws an XmlException, and that exception leaves the value handler and the
            // serialization running it.
            var xml = XCeedCompression.Decode(bytes, false);
            var xEle = XElement.Parse(xml);
            // The parsed tree becomes the last child of the open item's element at the moment the
            // handler runs.
            if (xEle != null) element.Add(xEle);
        }

        /// <summary>
        /// Shared handler for the free-field collections of both IAkt and IPerson.
        /// It sets doIterate to false and hands the items to FreieFelderXElementBuilder, so
        /// the serializer does not also write them in its default way. Any other owner type throws
        /// NotSupportedException.
        /// </summary>
        static XElement BuildFreieFelderXElement(PropertyInfo info, object parentItem, IEnumerable items, XElement parentXElement, out bool doIterate)
        {
            // Setting doIterate to false first means the serializer skips its default per-item
            // output, even if the builder call below throws.
            doIterate = false;

            // Cast is lazy, so an item that does not implement IFreiesFeld raises
            // InvalidCastException only when the builder enumerates the sequence, not here; a null
            // items argument makes Cast throw ArgumentNullException at once.
            var castItems = items.Cast<IFreiesFeld>();
            // IPerson is tested first, so an owner implementing both interfaces uses the person's
            // Id. Example: for an IAkt owner the case Id is passed on, and a null parentItem
            // matches neither pattern and throws NotSupportedException.
            var ownerId = parentItem is IPerson person ? person.Id : parentItem is IAkt akt ? akt.Id : throw new NotSupportedException();

            // The builder receives the owner id and the typed items, and its result is appended as
            // a child of the owner's element rather than replacing anything already there.
            parentXElement.Add(FreieFelderXElementBuilder.Build(ownerId, castItems));
            // Returns the same parent element it received, as the Person handler above does, so
            // the caller continues writing into the owner's element.
            return parentXElement;
        }
    }
}
