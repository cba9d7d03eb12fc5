/*
 * Records that a Sachbearbeiter used a Leistung Kürzel on a given date, with all four fields
 * required. LKurz is a plain string of up to 10 characters, with no References attribute and no
 * navigation property.
 */
using System;
using Evvovio.Metadata.Attributes;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("Letzte Leistungskürzel", PluralLabel="Letzte Leistungskürzel")]
    [Entity]
    public interface ILetzteLeistungskuerzel
    {
        [MemberMetadata("Id letzte Leistung", IsVisible=false)]
        [Required] // set by database
        int Id { get; set; }

        [MemberMetadata("Datum der Nutzung")]
        [Required]
        DateTime Datum { get; set; }

        [MemberMetadata("Sachbearbeiter")]
        [StringLength(3)]
        [Sachbearbeiter]
        [Required]
        string Sachbearbeiter { get; set; }

        [MemberMetadata("Leistung Kurzbezeichnung")]
        [StringLength(10)]
        [Required]
        string LKurz { get; set; }
    }
}
