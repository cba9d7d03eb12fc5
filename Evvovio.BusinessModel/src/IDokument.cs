/*
 * Dispatched entity for a document that implements IAktInhalt and belongs to an IAkt through the
 * nullable AktId and Akt, which is marked [Parent]. Besides dates, Sachbearbeiter codes and a
 * subject, it stores mail data: address, time, attachment count and names, and checksums. A
 * read-only BearbeitungsInfo records who created and edited it. Its stored file is reached through
 * DmsElementId and DmsElement, and Zusätze and TerminDokumente hold its dependent records.
 */
using System;
using System.Collections.Generic;

using Evvovio.Metadata.Attributes;
using Evvovio.Security;

namespace Evvovio.BusinessModel;

[Entity(IsDispatched = true)]
[TypeMetadata("Dokument", PluralLabel = "Dokumente")]
public interface IDokument : IAktInhalt
{
	[MemberMetadata("Zähler", IsVisible = false)]
	[Required]
	int Id { get; }

	[MemberMetadata("ANr", IsVisible = false)]
	int? AktId { get; set; }

    [MemberMetadata("Akt")]
	[Parent]
	IAkt Akt { get; set; }

	/// <summary>
	/// Datum, ErledigtDatum, GemeldetAmDatum and MailZeitpunkt are all marked as date-only values.
	/// </summary>
	[MemberMetadata("Datum")]
	[DateTime(DateTimeType.Date)]
	DateTime? Datum { get; set; }

	[MemberMetadata("Erledigt Datum")]
	[DateTime(DateTimeType.Date)]
	DateTime? ErledigtDatum { get; set; }

	[MemberMetadata("An-Sachbearbeiter")]
	[StringLength(3)]
	[Sachbearbeiter]
	string Sachbearbeiter { get; set; }

	[MemberMetadata("Von-Sachbearbeiter")]
	[StringLength(3)]
	[Sachbearbeiter]
	string VonSachbearbeiter { get; set; }

	[MemberMetadata("An-Betreff")]
	[StringLength(250)]
	string Betreff { get; set; }

	/// <summary>
	/// Marked obsolete with DmsElement named as its replacement. It stays hidden in the interface,
	/// so code that still uses it compiles with a warning.
	/// </summary>
	[MemberMetadata("Dateipfad", IsVisible = false)]
	[StringLength(250)]
	[Obsolete("DmsElement ersetzt diese Property")]
	string Dateipfad { get; set; }

	[MemberMetadata("Memo")]
	[StringFormat(StringFormat.Mutilline)]
	string Memo { get; set; }

	[MemberMetadata("LinkArt")]
	LinkArt? LinkArt { get; set; }

	[MemberMetadata("Status")]
	[StringLength(8)]
	string Status { get; set; }

	[MemberMetadata("Beilagennummer")]
	[StringLength(10)]
	string Beilagennummer { get; set; }

	[MemberMetadata("Ungelesen")]
	bool? Ungelesen { get; set; }

	[MemberMetadata("Gemeldet Datum")]
	[DateTime(DateTimeType.Date)]
	DateTime? GemeldetAmDatum { get; set; }

	[MemberMetadata("Anzahl Anhänge")]
	int? AnzahlMailAnhänge { get; set; }

	[MemberMetadata("Dateinamen der Anhänge")]
	[StringLength(255)]
	string AnhangDateiNamen { get; set; }

	[MemberMetadata("Art des Dokuments")]
	DokumentArt? DokumentArt { get; set; }

	[MemberMetadata("Mailadresse")]
	[StringLength(255)]
	string MailAdresse { get; set; }

	[MemberMetadata("Mailzeitpunkt")]
	[DateTime(DateTimeType.Date)]
	DateTime? MailZeitpunkt { get; set; }

	[MemberMetadata("Tag")]
	int? Tag { get; set; }

	[MemberMetadata("Checksumme für E-Mails")]
	[StringLength(50)]
	string MailCheckSumme { get; set; }

	[MemberMetadata("Datei Checksumme")]
	[StringLength(50)]
	string DateiCheckSumme { get; set; }

	[MemberMetadata("BearbeitungsInfo")]
	IBearbeitungsInfo BearbeitungsInfo { get; }

	/// <summary>
	/// DmsElementId and DmsElement take the place of the obsolete Dateipfad.
	/// </summary>
	int? DmsElementId { get; set; }

	IDmsElement DmsElement { get; set; }

	/// <summary>
	/// Both collections are get-only, so callers change their contents instead of assigning new
	/// collections.
	/// </summary>
	ICollection<IDokumentZusatz> Zusätze { get; }
	ICollection<ITerminDokument> TerminDokumente { get; }
}
