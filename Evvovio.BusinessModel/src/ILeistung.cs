/*
 * Declares the record for one Leistung booked on an Akt, as an entity interface whose members
 * carry display labels, length limits and relations through attributes. Most links come as a
 * nullable id next to a navigation property, such as AktId with Akt, GerichtId with Gericht,
 * DokumentId with Dokument, TitelId with Titel and OffenerPostenId with OffenerPosten. The two
 * owned lists, Barauslagen and Sachbearbeiter, hold child rows that point back through their own
 * Owner-marked Leistung property and a non-nullable LeistungId.
 */
using System;
using System.Collections.Generic;
using Evvovio.Metadata.Attributes;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("Leistung", PluralLabel="Leistungen")]
    [Entity(IsDispatched=true)]
    public interface ILeistung : IAktInhalt
    {
        [MemberMetadata("Zähler", IsVisible=false)]
        [Required] // set by database
        int Id { get; }

        /// <summary>
        /// Nullable, so a Leistung with no Akt key can be represented even though Akt is marked
        /// Parent.
        /// </summary>
        int? AktId { get; set; }

        [MemberMetadata("Akt")]
        [Parent]
        IAkt Akt { get; set; }

        [MemberMetadata("Datum")]
        DateTime? Datum { get; set; }

        [MemberMetadata("Leistung")]
        [StringLength(10)]
        string LeistungKurz { get; set; }

        [MemberMetadata("Honorartext")]
        [StringLength(250)]
        string Honorartext { get; set; }

        [MemberMetadata("Kosten Entscheidung")]
        [StringLength(3)]
        string KostenEntscheidung { get; set; }

        int? GerichtId { get; set; }

        [MemberMetadata("Gericht")]
        IPerson Gericht { get; set; }

        [MemberMetadata("Gegen Wen")]
        [StringLength(50)]
        string GegenWen { get; set; }

        [MemberMetadata("Anzahl Halbe")]
        byte? Halbe { get; set; }

        [MemberMetadata("Verbindungsgebühr in %")]
        decimal? VerbindungsgebührProzentsatz { get; set; }

        [MemberMetadata("Streitgenossenzuschlag in %")]
        decimal? StreitgenossenzuschlagProzentsatz { get; set; }

        [MemberMetadata("Zuschlag in %")]
        decimal? ZuschlagProzentsatz { get; set; }

        [MemberMetadata("Bemessungsgrundlage nach RAT")]
        decimal? BemessungRAT { get; set; }

        [MemberMetadata("Bemessungsgrundlage nach AHR")]
        decimal? BemessungAHR { get; set; }

        [MemberMetadata("Verdienst", Description="berechneter (VERDER) bzw. händisch erfasster Verdienst (ohne ES, BAR, USt).")]
        decimal? Verdienst { get; set; }

        [MemberMetadata("Memo")]
        [StringFormat(StringFormat.RichTextPlain)]
        string Memo { get; set; }

        [MemberMetadata("Abrechnung", Description="Datum, wann die Leistung in einer Honorarnote abgerechnet wurde.")]
        DateTime? DatumAbrechnung { get; set; }

        [MemberMetadata("ISC Antwort", IsVisible=false)]
        string ISCAntwort { get; set; }

        [MemberMetadata("Titel Zähler", IsVisible=false)]
        int? TitelId { get; set; }

        [MemberMetadata("Titel")]
        ITitel Titel { get; set; }

        [MemberMetadata("Gemeldet am")]
        DateTime? GemeldetAm { get; set; }

        [MemberMetadata("Dokument Link", IsVisible=false)]
        int? DokumentId { get; set; }

        [MemberMetadata("Dokument")]
        IDokument Dokument { get; set; }

        [MemberMetadata("Status")]
        [StringLength(2)]
        string Status { get; set; }

        [MemberMetadata("Einheitssatz")]
        EinheitssatzKennzeichen? Einheitssatz { get; set; }

        [MemberMetadata("Bearbeitungs Info")]
        IBearbeitungsInfo BearbeitungsInfo { get; }

        [MemberMetadata("Intern")]
        bool? Intern { get; set; }

        [MemberMetadata("Gruppe")]
        [StringLength(3)]
        string Gruppe { get; set; }

        [MemberMetadata("OP Link", IsVisible=false)]
        int? OffenerPostenId { get; set; }

        [MemberMetadata("Offener Posten")]
        IOffenerPosten OffenerPosten { get; set; }

        [MemberMetadata("Barauslagen", IsOwner=true)]
        [ListOffset(1)]
        IList<ILeistungBarauslage> Barauslagen { get; }

        [MemberMetadata("Sachbearbeiter", IsOwner=true)]
        [ListOffset(1)]
        IList<ILeistungSachbearbeiter> Sachbearbeiter { get; }

        /// <summary>
        /// Einzahler and KVor carry no metadata attributes, unlike most members here.
        /// </summary>
        int? Einzahler { get; set; }
        byte[] KVor { get; set; }
        [MemberMetadata("Tag")]
        int? Tag { get; set; }
        [MemberMetadata("Teilakt Pfad")]
        [StringLength(255)]
        string TeilaktPfad { get; set; }

        [MemberMetadata("Produkt")]
        ILeistung Produkt { get; set; }

        int? AktLeistungID { get; set; }
    }
}
