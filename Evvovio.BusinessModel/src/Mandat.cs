using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel
{
	/// <summary>
	/// Eine Akt
	/// </summary>
	[Entity(IsDispatched = true)]
	[TypeMetadata("Akt", PluralLabel = "Akten")]
	[System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "InconsistentNaming")]
	public interface IAkt
	{
		/// <summary>
		/// Die ANr
		/// </summary>
		[Required]
		[MemberMetadata("ANr", IsVisible = false)]
		int Id { get; }

		/// <summary>
		/// Kurzbezeichnung
		/// </summary>
		[Required(ApplyToSchema = false)]
		[Unique]
		[StringLength(25)]
		[MemberMetadata("Kurzbezeichnung", ShortLabel = "Kurz")]
		string? AKurz { get; set; }

		/// <summary>
		/// Causa
		/// </summary>
		[StringLength(150)]
		[MemberMetadata("Causa")]
		string? Causa { get; set; }

		/// <summary>
		/// Anwalt - Name
		/// </summary>
		[StringLength(3)]
		[Sachbearbeiter]
		[MemberMetadata("Anwalt")]
		string? Rechtsanwalt { get; set; }

		/// <summary>
		/// Sachbearbeiter - Name
		/// </summary>
		[StringLength(3)]
		[Sachbearbeiter]
		[MemberMetadata("Sachbearbeiter")]
		string? Sachbearbeiter { get; set; }

		/// <summary>
		/// Gets or sets the bearbeitungsinfo.
		/// </summary>
		/// <value>
		/// The bearbeitungsinfo.
		/// </value>
		[MemberMetadata("BearbeitungsInfo")]
		IBearbeitungsInfo BearbeitungsInfo { get; }

		/// <summary>
		/// Beteiligte an diesem Akt
		/// </summary>
		[MemberMetadata("Beteiligte", IsOwner = true)]
		ICollection<IAktBeteiligter> Beteiligte { get; }

		/// <summary>
		/// Freie Felder an diesem Akt
		/// </summary>
		[MemberMetadata("Freie Felder", IsOwner = true)]
		ICollection<IAktFreiesFeld> FreieFelder { get; }

		/// <summary>
		/// Felder an diesem Akt
		/// </summary>
		[MemberMetadata("Aktfelder")]
		IAktFelder Felder { get; }

		/// <summary>
		/// Freie Kennzeichenfelder
		/// </summary>
		[MemberMetadata("Freie Kennzeichenfelder")]
		IAktFreieKennzeichen FreieKennzeichen { get; }

		/// <summary>
		/// Abrechnungseigenschaften
		/// </summary>
		[MemberMetadata("Verrechnungseigenschaften")]
		IAktVerrechnung Verrechnung { get; }

		/// <summary>
		/// Betreibungseigenschaften
		/// </summary>
		[MemberMetadata("Betreibungseigenschaften")]
		IAktBetreibung Betreibung { get; }

		/// <summary>
		/// Die KlientID
		/// </summary>
		[MemberMetadata("Klient 1", IsVisible = false)]
		int? Klient1Id { get; set; }

		/// <summary>
		/// Der Klient
		/// </summary>
		[MemberMetadata("Klient 1")]
		IPerson? Klient1 { get; set; }

		/// <summary>
		/// Die GegnerID
		/// </summary>
		[MemberMetadata("Gegner 1", IsVisible = false)]
		int? Gegner1Id { get; set; }

		/// <summary>
		/// Der Klient
		/// </summary>
		[MemberMetadata("Gegner 1")]
		IPerson? Gegner1 { get; set; }

		/// <summary>
		/// Die GericheId
		/// </summary>
		[MemberMetadata("Gericht 1", IsVisible = false)]
		int? Gericht1Id { get; set; }

		/// <summary>
		/// Der Gericht
		/// </summary>
		[MemberMetadata("Gericht 1", IsVisible = false)]
		IPerson? Gericht1 { get; set; }

		/// <summary>
		/// Anlagedatum
		/// </summary>
		[DateTime(DateTimeType.Unspecified)]
		[MemberMetadata("Anlagedatum")]
		DateTime? Anlagedatum { get; set; }

		/// <summary>
		/// Erledigt am
		/// </summary>
		[DateTime(DateTimeType.Unspecified)]
		[MemberMetadata("Erledigt am")]
		DateTime? ErledigtDatum { get; set; }

		/// <summary>
		/// Ablagenummer
		/// </summary>
		[StringLength(30)]
		[MemberMetadata("Ablagenummer")]
		string? AblageNr { get; set; }

		/// <summary>
		/// Anlagestatus
		/// </summary>
		[StringLength(8)]
		[MemberMetadata("Status")]
		string? Status { get; set; }

		/// <summary>
		/// Frist
		/// </summary>
		[DateTime(DateTimeType.Unspecified)]
		[MemberMetadata("Frist")]
		DateTime? FristDatum { get; set; }

		/// <summary>
		/// RAT für Abrechung in der Leistungserfassung ( wird nur für Light verwendet)
		/// </summary>
		[MemberMetadata("Bemessung nach RAT")]
		decimal? BemessungRatFürLeistungserfassung { get; set; }

		/// <summary>
		/// Bemessung nach AHR
		/// </summary>
		[MemberMetadata("Bemessung nach AHR")]
		decimal? BemessungAHR { get; set; }

		/// <summary>
		/// StreitgenossenZuschlag
		/// </summary>
		[MemberMetadata("Streitgenossenzuschlag in %")]
		decimal? StreitgenossenzuschlagInProzent { get; set; }

		/// <summary>
		/// Memo ( wird nur für Light verwendet)
		/// </summary>
		[StringFormat(StringFormat.MultipleLines)]
		[MemberMetadata("Memo")]
		string? Memo { get; set; }

		/// <summary>
		/// ProzeßArt (A = Aktivprozess, P = Passivprozess)
		/// </summary>
		[StringLength(1)]
		[MemberMetadata("Aktivprozess / Passivprozess")]
		string? ProzessArt { get; set; }

		/// <summary>
		/// Der Überweisungstext. Wenn <see langword="null" /> wird der Standard-Überweisungstext aus den Texten verwendet.
		/// </summary>
		[StringLength(50)]
		[MemberMetadata("Text für Überweisung")]
		string? Überweisungstext { get; set; }

		/// <summary>
		/// Anrede
		/// </summary>
		[StringLength(50)]
		[MemberMetadata("Anredetext")]
		string? Anrede { get; set; }

		/// <summary>
		/// Gets or sets the aktmitarbeiter.
		/// </summary>
		/// <value>
		/// The aktmitarbeiter.
		/// </value>
		[StringLength(37)]
		[MemberMetadata("Zu Handen")]
		string? ZuHanden { get; set; }

		/// <summary>
		/// Gets or sets the a english.
		/// </summary>
		/// <value>
		/// The a english.
		/// </value>
		[MemberMetadata("Alternativer Honorarvorschlag")]
		bool? HonorarVorschlagEnglisch { get; set; }

		/// <summary>
		/// Gets or sets the kontovorschlag für überweisung.
		/// </summary>
		/// <value>
		/// The kontovorschlag für überweisung.
		/// </value>
		[MemberMetadata("Kontovorschlag für Überweisungen")]
		int? KontovorschlagFürÜberweisung { get; set; }

		/// <summary>
		/// Der Betreff der Mandantenkostennoten bzw. die Spalte im Aktinhalt / Text.
		/// </summary>
		[StringLength(255)]
		[MemberMetadata("Betreff für Kostennoten und Funktion 'Aktinhalt / Text'")]
		string? Betreff { get; set; }

		/// <summary>
		/// Die Änderungsdatum des Aktstatus.
		/// </summary>
		[MemberMetadata("Änderungsdatum Status")]
		DateTime? StatusÄnderungsdatum { get; set; }

		/// <summary>
		/// Das Team.
		/// </summary>
		[StringLength(200)]
		[MemberMetadata("Team")]
		string? Team { get; set; }

		/// <summary>
		/// Die Unternummer.
		/// </summary>
		[MemberMetadata("Nummer")]
		int? Nummer { get; set; }

		/// <summary>
		/// Die interner Leistungseigenschaft.
		/// </summary>
		[MemberMetadata("Akt Verrechenbar")]
		bool? InternAsDefault { get; set; }

		/// <summary>
		/// Wenn zutreffend, dann das Anlegedatum in ADVOCOM.
		/// </summary>
		[MemberMetadata("Gemeldet am")]
		DateTime? GemeldetAm { get; set; }

		/// <summary>
		/// Evvovio11: Der ACL-Wert für Sichtbarkeit
		/// </summary>
		[MemberMetadata("ACLID", IsVisible = false)]
		Guid? ACLID { get; set; }

		/// <summary>
		/// Die Geschäftszahl
		/// </summary>
		[StringLength(100)]
		[MemberMetadata("Geschäftszahl")]
		string? Geschäftszahl { get; set; }

		/// <summary>
		/// DMS-Einstellungen
		/// </summary>
		[MemberMetadata("DMS Einstellungen", IsVisible = false)]
		IDmsSettings? Dms { get; set; }

		/// <summary>
		/// DMS-Id
		/// </summary>
		[MemberMetadata("DMS Id", IsVisible = false)]
		Guid? DmsId { get; set; }

		/// <summary>
		/// Basiswährung
		/// </summary>
		[StringLength(3)]
		[MemberMetadata("Basiswährung")]
		string? Basiswährung { get; set; }

		/// <summary>
		/// Mindestverrechnungszeiteinheit
		/// </summary>
		[MemberMetadata("Mindestminuten")]
		int? MindestMinuten { get; set; }

		/// <summary>
		/// Wenn zutreffend: Sacbearbeiter-Standort des aktvollendenden Sachbearbeiters
		/// </summary>
		[StringLength(10)]
		[MemberMetadata("Standort")]
		string? Standort { get; set; }

		/// <summary>
		/// Wenn zutreffend: Fachgebiet des aktvollendenden Sachbearbeiters
		/// </summary>
		[StringLength(4)]
		[MemberMetadata("Fachgebiet")]
		string? Fachgebiet { get; set; }

		/// <summary>
		/// Referenz zur Honorarvereinbarung
		/// </summary>
		[MemberMetadata("Referenz zur Honorarvereinbarung")]
		IAkt? ReferenzHonorarvereinbarung { get; set; }

		/// <summary>
		/// Zusätze an diesem Akt
		/// </summary>
		[MemberMetadata("Zusätze", IsOwner = true)]
		ICollection<IAktZusatz> Zusätze { get; }

		/// <summary>
		/// Leistungen an diesem Akt
		/// </summary>
		[MemberMetadata("Leistungen")]
		ICollection<ILeistung> Leistungen { get; }

		/// <summary>
		/// Termine an diesem Akt
		/// </summary>
		[MemberMetadata("Termine")]
		ICollection<ITermin> Termine { get; }

		/// <summary>
		/// Offene Posten an diesem Akt
		/// </summary>
		[MemberMetadata("Offene Posten")]
		ICollection<IOffenerPosten> OffenePosten { get; }
	}

	/// <summary>
	/// Adressdaten oder Teile an Adressdaten für die allg. Schwerpresse
	/// </summary>
	[ComplexType]
	[TypeMetadata("Adressdaten")]
	public interface IAdresse
	{
		/// <summary>
		/// Straße
		/// </summary>
		[StringLength(100)]
		[MemberMetadata("Straße")]
		string? Straße { get; set; }

		/// <summary>
		/// PLZ
		/// </summary>
		[StringLength(35)]
		[MemberMetadata("Plz")]
		string? Plz { get; set; }

		/// <summary>
		/// Ort
		/// </summary>
		[StringLength(95)]
		[MemberMetadata("Ort")]
		string? Ort { get; set; }

		/// <summary>
		/// LänderKürzel
		/// </summary>
		[StringLength(3)]
		[MemberMetadata("LänderKürzel")]
		string? LänderKürzel { get; set; }
	}

	/// <summary>
	/// Aktbeteiligter
	/// </summary>
	/// <remarks>
	/// Bei der Verwendung der <see cref="ICollection{IAktBeteiligter}"/> ist unbedingt darauf zu achten, 
	/// dass die Methode <see cref="ClearAndDispose"/> ausgeführt wird, 
	/// wenn die Liste geleert werden soll, da sonst eine nicht-referentielle Beziehung 
	/// entsteht und somit verwaiste Datensätze in der Datenbank zurück bleiben.
	/// </remarks>
	[Entity]
	[TypeMetadata("Aktbeteiligter", PluralLabel = "Aktbeteiligte")]
	[DefaultSortKey("Funktion")]
	public interface IAktBeteiligter
	{
		/// <summary>
		/// Zähler
		/// </summary>
		[MemberMetadata("Zähler", IsVisible = false)]
		[Required]
		int Id { get; }

		/// <summary>
		/// Akt
		/// </summary>
		[MemberMetadata("Akt")]
		[Owner]
		IAkt? Akt { get; set; }

		/// <summary>
		/// Akt-ID
		/// </summary>
		[MemberMetadata("Akt Id", IsVisible = false)]
		int? AktId { get; set; }

		/// <summary>
		/// Person
		/// </summary>
		[MemberMetadata("Person")]
		IPerson? Person { get; set; }

		/// <summary>
		/// PersonID
		/// </summary>
		[MemberMetadata("Person Id", IsVisible = false)]
		int? PersonId { get; set; }

		/// <summary>
		/// Vertreter
		/// </summary>
		[MemberMetadata("Vertreter")]
		IPerson? Vertreter { get; set; }

		/// <summary>
		/// Funktion
		/// </summary>
		[StringLength(50)]
		[MemberMetadata("Funktion")]
		[DefaultComparer(
				typeof(Comparer.AktBeteiligterFunktionComparer),
				ComparerUsage.Sort)]
		string? Funktion { get; set; }

		/// <summary>
		/// Reihung
		/// </summary>
		[MemberMetadata("Reihung")]
		[DefaultComparer(
				typeof(Comparer.AktBeteiligterReihungComparer),
				ComparerUsage.Sort)]
		short? Reihung { get; set; }

		/// <summary>
		/// Bemerkung zum Mandantenraster auf dem Aktenreiter: Beteiligte (? BemerFell)
		/// </summary>
		[StringLength(255)]
		[MemberMetadata("Bemerkung")]
		string? Bemerkung { get; set; }

		/// <summary>
		/// Wenn zutreffend: Nebenintervenient
		/// </summary>
		[MemberMetadata("Nebenintervenient")]
		bool? IstNebenintervenient { get; set; }
	}

	// Stale copies of IAktFreiesFeld, IAktFelder, IAktZusatz, IAktFreieKennzeichen and IAktVerrechnung: the
	// callers use AktFreiesFeld.generated.cs, AktFelder.generated.cs, IAktZusatz.cs, AktFreieKennzeichen.generated.cs
	// and AktVerrechnung.g.cs, so these stay out of the build.
	/*
	/// <summary>
	/// Freies Feld für einen Akt
	/// </summary>
	[Entity]
	[TypeMetadata("Freies Feld", PluralLabel = "Freie Felder", ShortLabel = "FF")]
	[DefaultSortKey("Name", Direction = SortDirection.Ascending)]
	public interface IAktFreiesFeld
	{
		/// <summary>
		/// Id
		/// </summary>
		[MemberMetadata("Id", IsVisible = false)]
		[Required]
		int Id { get; }

		/// <summary>
		/// Akt
		/// </summary>
		[MemberMetadata("Akt")]
		[Owner]
		IAkt? Akt { get; set; }

		/// <summary>
		/// Akt-ID
		/// </summary>
		[MemberMetadata("Akt Id", IsVisible = false)]
		int? AktId { get; set; }

		/// <summary>
		/// Die Bezeichnung der Bedienerfunktion
		/// </summary>
		[MemberMetadata("Name")]
		ISachbearbeiterFunktion Funktion { get; set; }

		/// <summary>
		/// Feldtext des freien Feldes
		/// </summary>
		[StringLength(220)]
		[MemberMetadata("Bemerkung")]
		string? Bemerkung { get; set; }
	}

	/// <summary>
	/// Felder an einem Akt
	/// </summary>
	[ComplexType]
	[TypeMetadata("Aktfelder")]
	public interface IAktFelder
	{
		/// <summary>
		/// Bemerkung zum Mandantenraster: Sonstige (BemerSonst)
		/// </summary>
		[StringLength(255)]
		[MemberMetadata("Sonstige")]
		string? BemerkungSonstige { get; set; }

		/// <summary>
		/// Bemerkung zum Mandantenraster: Strafe (BemerStraf)
		/// </summary>
		[StringLength(255)]
		[MemberMetadata("Strafe")]
		string? BemerkungStrafe { get; set; }

		/// <summary>
		/// Wenn zutreffend: Übersetzer
		/// </summary>
		[MemberMetadata("Übersetzer")]
		bool? IstÜbersetzer { get; set; }
	}

	/// <summary>
	/// Zusätze für einen Akt
	/// </summary>
	[Entity]
	[TypeMetadata("Aktzusatz", PluralLabel = "Aktzusätze")]
	[DefaultSortKey("Funktion", Direction = SortDirection.Ascending)]
	public interface IAktZusatz
	{
		/// <summary>
		/// Id
		/// </summary>
		[MemberMetadata("Id", IsVisible = false)]
		[Required]
		int Id { get; }

		/// <summary>
		/// Akt
		/// </summary>
		[MemberMetadata("Akt")]
		[Owner]
		IAkt? Akt { get; set; }

		/// <summary>
		/// Akt-ID
		/// </summary>
		[MemberMetadata("Akt Id", IsVisible = false)]
		int? AktId { get; set; }

		/// <summary>
		/// Text
		/// </summary>
		[StringLength(255)]
		[Required]
		[MemberMetadata("Text")]
		string? Text { get; set; }

		/// <summary>
		/// Bemerkung bzw. Quelle des Textes
		/// </summary>
		[StringLength(20)]
		[MemberMetadata("Bemerkung / Quelle")]
		string? Bemerkung { get; set; }
	}

	/// <summary>
	/// Freie Kennzeichenfelder (Light)
	/// </summary>
	[ComplexType]
	[TypeMetadata("Freie Kennzeichenfelder")]
	public interface IAktFreieKennzeichen
	{
		/// <summary>
		/// Freies Feld (Kennz1)
		/// </summary>
		[StringLength(40)]
		[MemberMetadata("Kennzeichen 1")]
		string? Kennz1 { get; set; }

		/// <summary>
		/// Freies Feld (Kennz2)
		/// </summary>
		[StringLength(40)]
		[MemberMetadata("Kennzeichen 2")]
		string? Kennz2 { get; set; }

		/// <summary>
		/// Freies Feld (Kennz3)
		/// </summary>
		[StringLength(40)]
		[MemberMetadata("Kennzeichen 3")]
		string? Kennz3 { get; set; }

		/// <summary>
		/// Freies Feld (Kennz4)
		/// </summary>
		[StringLength(40)]
		[MemberMetadata("Kennzeichen 4")]
		string? Kennz4 { get; set; }

		/// <summary>
		/// Freies Feld (Kennz5)
		/// </summary>
		[StringLength(40)]
		[MemberMetadata("Kennzeichen 5")]
		string? Kennz5 { get; set; }
	}

	/// <summary>
	/// Verrechnungseigenschaften eines Aktes
	/// </summary>
	[ComplexType]
	[TypeMetadata("Verrechnungseigenschaften eines Aktes")]
	public interface IAktVerrechnung
	{
		/// <summary>
		/// Einheitssatz
		/// </summary>
		[MemberMetadata("Einheitssatz")]
		bool? Einheitssatz { get; set; }

		/// <summary>
		/// Einheitssatzkennzeichen
		/// </summary>
		[MemberMetadata("Hauptleistung (Qualitätszone) mit verschiedenen Einheitssätzen")]
		EinheitssatzKennzeichen? EinheitssatzKennzeichen { get; set; }

		/// <summary>
		/// Einheitssatz
		/// </summary>
		[MemberMetadata("RAT bestimmt sich anhand der Gesamteinnahme (?abrates)")]
		bool? RatBestimmtSichAnhandVonEinnahmen { get; set; }

		/// <summary>
		/// Vorlage im Akt
		/// </summary>
		[MemberMetadata("Vorlage (A) siehe Aktenblatt (? vLage)")]
		bool? IstVorlage { get; set; }

		/// <summary>
		/// Abweichende BMggTgSz für AUT-Tickets (?)
		/// </summary>
		[MemberMetadata("Abweichende BMGG in EUR")]
		decimal? AbweichendeBmggTgSz { get; set; }
	}
	*/

	/// <summary>
	/// Metadatenobjekt für entsprechende Schnittstelle
	/// </summary>
	[ComplexType]
	[TypeMetadata("Betreibungseigenschaften eines Aktes")]
	public interface IAktBetreibung
	{
		/// <summary>
		/// Gerichtsgebühren
		/// </summary>
		[StringLength(1)]
		[MemberMetadata("Gerichtsgebühren")]
		string? GerichtsgebührenArt { get; set; }

		/// <summary>
		/// Höhe der Rate bei Ratenzahlungen
		/// </summary>
		[MemberMetadata("Höhe der Rate bei Ratenzahlung")]
		decimal RatenBetrag { get; set; }

		/// <summary>
		/// Wenn zutreffend handelt es sich bei diesem Geschäftsfall um Räumung
		/// </summary>
		[MemberMetadata("Räumung/Herausgabe")]
		bool? IstRäumung { get; set; }

		/// <summary>
		/// Wenn zutreffend handelt es sich bei diesem Geschäftsfall um Räumung und um Forderung(z.B. Mietzins)
		/// </summary>
		[MemberMetadata("Forderung (z.B. Mietzins)")]
		bool? IstRäumungUndForderung { get; set; }

		/// <summary>
		/// Bemessung der Räumung nach RAT
		/// </summary>
		[MemberMetadata("Räumung RAT")]
		decimal? BemessungRAT { get; set; }

		/// <summary>
		/// Text zum Räumungsobjekt
		/// </summary>
		[MemberMetadata("Beschreibung")]
		string? RäumungObjekt { get; set; }

		/// <summary>
		/// Bemessung nach GGG
		/// </summary>
		[MemberMetadata("Bemessung nach GGG")]
		decimal? BemessungGGG { get; set; }
	}
}
