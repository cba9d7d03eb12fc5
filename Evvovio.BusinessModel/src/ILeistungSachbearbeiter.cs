/*
 * Represents one Sachbearbeiter line under a Leistung, reached through ILeistung.Sachbearbeiter
 * and tied back by LeistungId and the Owner-marked Leistung. Each line records a Sachbearbeiter
 * and a FürSachbearbeiter, two kinds of time and a Honorar amount.
 */
using System;
using System.Linq.Expressions;
using Evvovio.Metadata.Attributes;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("Leistung Sachbearbeiter")]
    [Entity]
    public interface ILeistungSachbearbeiter
    {
        [MemberMetadata("Id", IsVisible=false)]
        int Id { get; }

        [MemberMetadata("Leistung Id", IsVisible=false)]
        int LeistungId { get; set; }

        [MemberMetadata("Leistung")]
        [Owner]
        ILeistung Leistung { get; set; }

        [MemberMetadata("Index")]
        short Index { get; set; }

        [MemberMetadata("Sachbearbeiter")]
        [StringLength(3)]
        [Sachbearbeiter]
        string Sachbearbeiter { get; set; }

        [MemberMetadata("Für SB")]
        [StringLength(3)]
        [Sachbearbeiter]
        string FürSachbearbeiter { get; set; }

        [MemberMetadata("Zeit")]
        [StringLength(10)]
        string ZeitVerrechenbar { get; set; }

        [MemberMetadata("Zeit NV")]
        [StringLength(10)]
        string ZeitNichtVerrechenbar { get; set; }

        [MemberMetadata("Honorar")]
        decimal? Honorar { get; set; }

        [MemberMetadata("Min Vb")]
        int? ZeitVerrechenbarInMinuten { get; set; }

        [MemberMetadata("Min NV")]
        int? ZeitNichtVerrechenbarInMinuten { get; set; }
    }
}
