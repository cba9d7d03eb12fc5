#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using System;
    using System.Collections.Generic;
    using Evvovio.Metadata.Attributes;
    using Evvovio.Security.Model;

    /// <summary>
    /// Der Datentyp für Personen und Firmen.
    /// </summary>
    [Entity(IsDispatched = true)]
    [TypeMetadata("Person", PluralLabel = "Personen")]
    public interface IPerson
    {
        /// <summary>
        /// Gets die ID dieser Person.
        /// </summary>
        [Required]
        [MemberMetadata("NNr", IsVisible = false)]
        int Id { get; }

        /// <summary>
        /// Gets or sets das Kürzel dieser Person.
        /// </summary>
        [StringLength(15)]
        [Required(ApplyToSchema = false)]
        [Unique]
        [MemberMetadata("Kurzbezeichnung", ShortLabel = "Kurz")]
        string NKurz { get; set; }

        /// <summary>
        /// Gets die Bearbeitungsinformationen für diese Person.
        /// </summary>
        [MemberMetadata("BearbeitungsInfo")]
        IBearbeitungsInfo BearbeitungsInfo { get; }

        /// <summary>
        /// Gets or sets der Titel dieser Person.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Titel")]
        string Titel { get; set; }

        /// <summary>
        /// Gets or sets gesetzt wenn diese Person eine Firma ist.
        /// </summary>
        [MemberMetadata("FirmaJN")]
        bool? IstFirma { get; set; }

        /// <summary>
        /// Gets or sets der Vorname der Person.
        /// </summary>
        [StringLength(80)]
        [Keyword]
        [MemberMetadata("Vorname")]
        string Vorname { get; set; }

        /// <summary>
        /// Gets or sets der erste Nachname dieser Person.
        /// </summary>
        [StringLength(80)]
        [Keyword(FieldName = "Nachname")]
        [MemberMetadata("Name1")]
        string Name1 { get; set; }

        /// <summary>
        /// Gets or sets der zweite Nachname dieser Person.
        /// </summary>
        /// <remarks>
        /// Für Frauen steht hier der Geburtsname.
        /// </remarks>
        [StringLength(80)]
        [Keyword(FieldName = "Nachname")]
        [MemberMetadata("Name2")]
        string Name2 { get; set; }

        /// <summary>
        /// Gets or sets der dritte Nachname dieser Person.
        /// </summary>
        /// <remarks>
        /// Bei Frauen steht hier der frühere, nach der Scheidung nicht weitergeführte Familiennachname.
        /// </remarks>
        [StringLength(80)]
        [Keyword(FieldName = "Nachname")]
        [MemberMetadata("Name3")]
        string Name3 { get; set; }

        /// <summary>
        /// Gets or sets ein weiterer Nachname dieser Person.
        /// </summary>
        [StringLength(80)]
        [MemberMetadata("Name4")]
        string Name4 { get; set; }

        /// <summary>
        /// Gets or sets die formale Anrede dieser Person.
        /// </summary>
        [KürzelAttribute("Anred", "Text", AllowCustomValue = true)]
        [StringLength(250)]
        [MemberMetadata("Anrede")]
        string Anrede { get; set; }

        /// <summary>
        /// Gets or sets die informelle Anrede dieser Person.
        /// </summary>
        [StringLength(30)]
        [MemberMetadata("Kurzanrede")]
        string Kurzanrede { get; set; }

        /// <summary>
        /// Gets or sets der Beruf dieser Person.
        /// </summary>
        [StringLength(80)]
        [MemberMetadata("Beruf")]
        string Beruf { get; set; }

        /// <summary>
        /// Gets or sets die rechtliche Beziehung dieser Person zur Kanzlei.
        /// </summary>
        [StringLength(20)]
        [MemberMetadata("BeziehungKanzlei")]
        string BeziehungKanzlei { get; set; }

        /// <summary>
        /// Gets die Adresse dieser Person.
        /// </summary>
        [MemberMetadata("Adressdaten")]
        IAdresse Adressdaten { get; }

        /// <summary>
        /// Gets or sets das Geburtsdatum dieser Person.
        /// </summary>
        [MemberMetadata("Geboren")]
        [DateTime(DateTimeType.UseApplicationType)]
        DateTime? Geburtsdatum { get; set; }

        /// <summary>
        /// Gets or sets das Sterbedatum dieser Person.
        /// </summary>
        [MemberMetadata("Gestorben")]
        [DateTime(DateTimeType.UseApplicationType)]
        DateTime? Sterbedatum { get; set; }

        /// <summary>
        /// Gets or sets das Datum der Insolvenzeröffnung für diese Person.
        /// </summary>
        [MemberMetadata("Insolvent")]
        [DateTime(DateTimeType.UseApplicationType)]
        DateTime? Insolvenzeröffnungsdatum { get; set; }

        /// <summary>
        /// Gets or sets die Entmündigung dieser Person.
        /// </summary>
        [MemberMetadata("Entmündigt")]
        [DateTime(DateTimeType.UseApplicationType)]
        DateTime? Entmündigungsdatum { get; set; }

        /// <summary>
        /// Gets or sets interne, vertrauliche Kommentare für diese Person.
        /// </summary>
        [StringFormat(StringFormat.PlainText)]
        [MemberMetadata("Memo")]
        string Memo { get; set; }

        /// <summary>
        /// Gets die freien Kennzeichen für diese Person.
        /// </summary>
        [MemberMetadata("Freien Kennzeichenfelder")]
        IPersonFreieKennzeichen FreieKennzeichen { get; }

        /// <summary>
        /// Gets or sets die UID-Nummer der Person.
        /// </summary>
        [StringLength(20)]
        [MemberMetadata("UstID")]
        string UstID { get; set; }

        /// <summary>
        /// Gets die freien Datenfelder für eine Person.
        /// </summary>
        [MemberMetadata("Personfelder")]
        IPersonFelder Felder { get; }

        /// <summary>
        /// Gets or sets gesetzt, wenn dieses Objekt für eine Aktualisierung gesperrt ist (z.B. weil eine Terminserie eine Zugriffssperre auf dieses Objekt hat).
        /// </summary>
        [MemberMetadata("Update sperre")]
        bool? HatUpdateSperre { get; set; }

        /// <summary>
        /// Gets or sets die Sozialversicherungsnummer der Person (nur in Österreich).
        /// </summary>
        [StringLength(20)]
        [MemberMetadata("Sozialversicherungsnummer")]
        string Sozialversicherungsnummer { get; set; }

        /// <summary>
        /// Gets or sets die Firmenbuchnummer der Person.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Firmenbuchnummer")]
        string Firmenbuchnummer { get; set; }

        /// <summary>
        /// Gets or sets zusätzlich zu den Honorar-Mahnungsfristen für den Mandanten gibt es noch Mahn-Stufen für die gegnerischen Parteien der Forderung.
        /// </summary>
        /// <remarks>
        /// Die Angabe ist in Tagen und bezeichnet die Zeitspanne seit Erstellung der Rechnung.
        /// </remarks>
        [MemberMetadata("Honorarmahnungsfrist Stufe 1")]
        int? HonorarMahnungsfristStufe1 { get; set; }

        /// <summary>
        /// Gets or sets zusätzlich zu den Honorar-Mahnungsfristen für den Mandanten gibt es noch Mahn-Stufen für die gegnerischen Parteien der Forderung.
        /// </summary>
        /// <remarks>
        /// Die Angabe ist in Tagen und bezeichnet die Zeitspanne seit Erstellung der Rechnung.
        /// </remarks>
        [MemberMetadata("Honorarmahnungsfrist Stufe 2")]
        int? HonorarMahnungsfristStufe2 { get; set; }

        /// <summary>
        /// Gets or sets zusätzlich zu den Honorar-Mahnungsfristen für den Mandanten gibt es noch Mahn-Stufen für die gegnerischen Parteien der Forderung.
        /// </summary>
        /// <remarks>
        /// Die Angabe ist in Tagen und bezeichnet die Zeitspanne seit Erstellung der Rechnung.
        /// </remarks>
        [MemberMetadata("Honorarmahnungsfrist Stufe 3")]
        int? HonorarMahnungsfristStufe3 { get; set; }

        /// <summary>
        /// Gets or sets die für Debitoren- und Kreditorenkonten im Buchhaltungssystem verwendete Bankverbindung.
        /// </summary>
        /// <remarks>
        /// Während im SWIFT-System gültige IBAN/BIC-Kombinationen erwartet werden, kann hier auch ein Buchhaltungssystemschlüssel angegeben werden.
        /// </remarks>
        [StringLength(20)]
        [MemberMetadata("BH-Konto")]
        string KontonummerFürBuchhaltung { get; set; }

        /// <summary>
        /// Gets or sets um einen für Briefe (und eventuell andere Zwecke) vorgesehenen, alternativen Adressblock zu verwenden, an die Schlüsselnummer des Adressfeldes verbinden (#xx).
        /// </summary>
        [MemberMetadata("Adresse für Briefanschrift")]
        string AdresseFürBriefanschrift { get; set; }

        /// <summary>
        /// Deutschland: Einem Klientenstamm-Datensatz kann ein vierstelliges ADVM-Code zugeordnet werden, wobei der erste Teil (2 Zeichen) nur Buchstaben (in Grossbuchstaben) und nicht frei wählbar ist.
        /// </summary>
        /// <remarks>
        /// Der 2. Buchstabe hat folgende Bedeutung:
        /// A = Abgeber,
        /// R = Rechtsträger,
        /// K = Klient,
        /// S = Sachbearbeiter,
        /// V = Vollmachtgeber,
        /// W = Wahlanwalt (für Prozeßkostenhilfe-Verfahren bzw. Pflichtverteidigerbestellung),
        /// P = Praxisstatistik
        /// Die Kombination "VK" bezeichnet den Auftraggeber (bei Einzelanwälten meist der Mandant) für Versicherungssachen.
        /// Wenn im ersten Buchstaben ein V steht, kann der zweite Buchstabe R (Rechtsträger) fehlen, eingetragen werden muss er meistens trotzdem.
        /// Die beiden letzten Buchstaben sind frei wählbar.
        /// Die beiden ersten Zeichen verwendet die Justiz bei der Abrechnungsvergütung, die letzten beiden intern.
        /// </remarks>
        [StringLength(7)]
        [MemberMetadata("ADVM-Code")]
        string ADVMCode { get; set; }

        /// <summary>
        /// Gets or sets erzwungen, daß dieser Datensatz beim ERV-Login an das Gericht gemeldet wird.
        /// </summary>
        [MemberMetadata("GemeldetAm")]
        [DateTime(DateTimeType.UseApplicationType)]
        DateTime? GemeldetAm { get; set; }

        /// <summary>
        /// Gets or sets eine Referenz auf die für den Datensatz verwendeten Access Control Entries.
        /// </summary>
        [MemberMetadata("AktACLID", IsVisible = false)]
        Guid? AktACLID { get; set; }

        /// <summary>
        /// Gets or sets ein zusätzlicher, dem Nachnamen des Menschen zugeordneter Zusatz.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Nachgestellter Titel")]
        string NachgestellterTitel { get; set; }

        /// <summary>
        /// Gets die freien Datenfelder für diese Person.
        /// </summary>
        [MemberMetadata("Freie Felder", IsOwner = true)]
        ICollection<IPersonFreiesFeld> FreieFelder { get; }

        /// <summary>
        /// Gets die Personen, die in Beziehung zu dieser stehen.
        /// </summary>
        [MemberMetadata("Beteiligte", IsOwner = true)]
        ICollection<IPersonBeteiligter> Beteiligte { get; }

        /// <summary>
        /// Gets or sets die Firmennummer (as its 9-digit value).
        /// The DUNS is the Data Universal Numbering System.
        /// It is a unique nine-digit identifier issued by the US credit agency Dun & Bradstreet since the mid-1960s.
        /// It is used as a world standard to identify businesses globally.
        /// </summary>
        [MemberMetadata("DUNS Nummer")]
        int? DunsNummer { get; set; }

        /// <summary>
        /// Gets or sets die globale Firmennummer (as its 9-digit value) for the ultimate parent company.
        /// The DUNS is the Data Universal Numbering System.
        /// It is a unique nine-digit identifier issued by the US credit agency Dun & Bradstreet since the mid-1960s.
        /// It is used as a world standard to identify businesses globally.
        /// </summary>
        [MemberMetadata("Globale DUNS Nummer")]
        int? GlobalUltimateDunsNummer { get; set; }

        /// <summary>
        /// Gets or sets die Mutterkonzern-Person, auf deren Honorarvereinbarung verwiesen wird.
        /// </summary>
        IPerson ReferenzHonorarvereinbarungMutterkonzern { get; set; }

        /// <summary>
        /// Gets die Kontaktinformation für diese Person.
        /// </summary>
        [MemberMetadata("Kontakte", IsOwner = true)]
        ICollection<IPersonKontakt> Kontakte { get; }

        /// <summary>
        /// Gets die Bankverbindungen dieser Person.
        /// </summary>
        [MemberMetadata("Banken", IsOwner = true)]
        ICollection<IPersonBankverbindung> BankVerbindungen { get; }
    }
}
