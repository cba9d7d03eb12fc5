/*
 * Represents one Barauslage line under a Leistung, reached through ILeistung.Barauslagen and tied
 * back by LeistungId and the Owner-marked Leistung property. Each line has a position Index, a
 * 3-character Art, a USt rate, a Betrag and an optional amount with its own currency sign.
 */
using System;
using System.Linq.Expressions;
using Evvovio.Metadata.Attributes;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("Leistung Barauslage", PluralLabel="Leistung Barauslagen")]
    [Entity]
    public interface ILeistungBarauslage
    {
        int Id { get; }

        /// <summary>
        /// Not nullable, so every Barauslage row needs an owning Leistung.
        /// </summary>
        int LeistungId { get; set; }

        [Owner]
        ILeistung Leistung { get; set; }

        [MemberMetadata("Index")]
        short Index { get; set; }

        [MemberMetadata("Art")]
        [StringLength(3)]
        string Art { get; set; }

        [MemberMetadata("USt.")]
        decimal? UStSatz { get; set; }

        [MemberMetadata("Ansprechbar")]
        bool? Ansprechbar { get; set; }

        [MemberMetadata("Betrag")]
        decimal? Betrag { get; set; }

        [MemberMetadata("Lokalwährungszeichen")]
        [StringLength(3)]
        string Lokalwährungszeichen { get; set; }

        [MemberMetadata("Betrag in Lokalwährung")]
        decimal? Lokalwährungsbetrag { get; set; }
    }
}
