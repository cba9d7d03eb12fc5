/*
 * Describes one selectable kind of Leistung, keyed by a required Kürzel of up to 10 characters,
 * with Stufe texts, Honorarnote texts in two languages, two deadlines and Quickliste flags.
 * FolgeLeistung1, FolgeLeistung2 and LeistungVerdienstVerrechnung each reference another row of
 * this same type through its Kürzel, so entries can point to one another. The type is cached and
 * has Read as its default data right.
 */
using System.Linq.Expressions;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("Leistung Auswahl")]
    [Entity(IsCached=true)]
    [DefaultDataRights(DataAction.Read)]
    public interface ILeistungAuswahl
    {
        [MemberMetadata("Id", IsVisible=false)]
        int Id { get; }

        [MemberMetadata("Kürzel")]
        [StringLength(10)]
        [Required]
        string Kürzel { get; set; }

        [MemberMetadata("Dokument")]
        [StringLength(2)]
        string Dokument { get; set; }

        [MemberMetadata("Stufe 1")]
        [StringLength(30)]
        string Stufe1 { get; set; }

        [MemberMetadata("Stufe 2")]
        [StringLength(100)]
        string Stufe2 { get; set; }

        [MemberMetadata("Stufe 3")]
        [StringLength(130)]
        string Stufe3 { get; set; }

        [MemberMetadata("Text Honorarnote")]
        [StringLength(250)]
        string HonorarnoteText { get; set; }

        [MemberMetadata("Text Honorarnote Englisch")]
        [StringLength(250)]
        string HonorarnoteTextEnglisch { get; set; }

        [MemberMetadata("Frist 1")]
        short? Frist1InTagen { get; set; }

        [MemberMetadata("Frist 2")]
        short? Frist2InTagen { get; set; }

        [MemberMetadata("Vorgeschlagene Zeit : HHMM")]
        [StringLength(5)]
        string VorgeschlageneZeitHHMM { get; set; }

        [MemberMetadata("Benutzergeändert")]
        short? Benutzergeändert { get; set; }

        [MemberMetadata("Status")]
        [StringLength(3)]
        string Status { get; set; }

        [MemberMetadata("Quickliste")]
        bool? AnzeigenInQuickliste { get; set; }

        [MemberMetadata("Quickliste Outlook")]
        bool? AnzeigenInQuicklisteOutlook { get; set; }

        [MemberMetadata("Infotext")]
        string InfoText { get; set; }

        [MemberMetadata("Insolvenzcheck")]
        bool? IstInsolvenzcheck { get; set; }

        [MemberMetadata("Folge Leistung 1")]
        [StringLength(10)]
        [References(typeof(Evvovio.BusinessModel.ILeistungAuswahl), "Kürzel")]
        string FolgeLeistung1 { get; set; }

        [MemberMetadata("Folge Leistung 2")]
        [StringLength(10)]
        [References(typeof(Evvovio.BusinessModel.ILeistungAuswahl), "Kürzel")]
        string FolgeLeistung2 { get; set; }

        [MemberMetadata("Leistung Verdienstverrechnung")]
        [StringLength(10)]
        [References(typeof(Evvovio.BusinessModel.ILeistungAuswahl), "Kürzel")]
        string LeistungVerdienstVerrechnung { get; set; }
    }
}
