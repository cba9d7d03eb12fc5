/*
 * Describes one Offener Posten inside an Akt, with invoice numbers, dunning fields, five
 * non-nullable amounts, Storno details and a due date. Its links are AktId with the Parent-marked
 * Akt, PersonId with Person, DokumentId with Dokument and MasterOffenerPostenId with
 * MasterOffenerPosten. SubOffenePosten holds items of the same type, so one item can have sub
 * items. ILeistung points to this type through its OffenerPosten property.
 */
using System;
using System.Collections.Generic;
using Evvovio.Metadata.Attributes;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("Offener Posten", PluralLabel = "Offene Posten")]
    [Entity]
    public interface IOffenerPosten : IAktInhalt
    {
        int Id { get; }

        [MemberMetadata("Akt Id", IsVisible=false)]
        int? AktId { get; set; }

        [MemberMetadata("Akt")]
        [Parent]
        IAkt Akt { get; set; }

        [MemberMetadata("Person Id", IsVisible = false)]
        int? PersonId { get; set; }

        [MemberMetadata("Person")]
        IPerson Person { get; set; }

        [MemberMetadata("Datum")]
        DateTime? Datum { get; set; }

        [MemberMetadata("Rechnungsnummer 1")]
        [StringLength(9)]
        string Rechnungsnummer1 { get; set; }

        [MemberMetadata("Rechnungsnummer 2")]
        int? Rechnungsnummer2 { get; set; }

        [MemberMetadata("Betreff")]
        [StringLength(100)]
        string Betreff { get; set; }

        [MemberMetadata("Mahndatum")]
        DateTime? Mahndatum { get; set; }

        [MemberMetadata("Mahnstufe")]
        byte? Mahnstufe { get; set; }

        [MemberMetadata("Anforderung")]
        decimal Anforderung { get; set; }

        [MemberMetadata("Offen")]
        decimal Offen { get; set; }

        [MemberMetadata("Storno")]
        decimal Storno { get; set; }

        [MemberMetadata("Verrechnet")]
        decimal Verrechnet { get; set; }

        [MemberMetadata("Zahlung")]
        decimal Zahlung { get; set; }

        [MemberMetadata("Art")]
        [StringLength(1)]
        string Art { get; set; }

        [MemberMetadata("Dokument Id", IsVisible=false)]
        [References(typeof(Evvovio.BusinessModel.IDokument), "Id")]
        int? DokumentId { get; set; }

        [MemberMetadata("Dokument")]
        IDokument Dokument { get; set; }

        [MemberMetadata("Details", IsVisible = false)]
        byte[] Details { get; set; }

        [MemberMetadata("Honorare", IsVisible = false)]
        byte[] Honorare { get; set; }

        [MemberMetadata("Memo")]
        [StringFormat(StringFormat.RichTextPlain)]
        string Memo { get; set; }

        [MemberMetadata("Bearbeitungs Info")]
        IBearbeitungsInfo BearbeitungsInfo { get; }

        [MemberMetadata("Controlling")]
        bool? Controlling { get; set; }

        [MemberMetadata("OP Master Link", IsVisible = false)]
        int? MasterOffenerPostenId { get; set; }

        [MemberMetadata("Master Offener Posten")]
        IOffenerPosten MasterOffenerPosten { get; set; }

        DateTime? GemeldetAm { get; set; }

        [MemberMetadata("Tag")]
        int? Tag { get; set; }

        [MemberMetadata("Pfad")]
        [StringLength(255)]
        string TeilaktPfad { get; set; }

        [MemberMetadata("Storno Art")]
        short? StornoArt { get; set; }

        [MemberMetadata("Storno Grund")]
        [StringLength(200)]
        string StornoGrund { get; set; }

        [MemberMetadata("Sub OPs")]
        ICollection<IOffenerPosten> SubOffenePosten { get; }

        [MemberMetadata("ZielWährung")]
        [StringLength(3)]
        string ZielWährung { get; set; }

        [MemberMetadata("Fälligkeitsdatum")]
        DateTime? Fälligkeitsdatum { get; set; }
    }
}
