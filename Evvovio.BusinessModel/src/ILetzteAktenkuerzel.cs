/*
 * Records that a Sachbearbeiter used an Akt on a given date, with every field required and Akt
 * marked as Parent. Id is get-only, and AktId is a non-nullable int, so each row needs an Akt.
 */
using System;
using Evvovio.Metadata.Attributes;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("Letzte Aktenkürzel", PluralLabel="Letzte Aktenkürzel")]
    [Entity]
    public interface ILetzteAktenkuerzel
    {
        [MemberMetadata("Id letzter Akt", IsVisible=false)]
        [Required] // set by database
        int Id { get; }

        [MemberMetadata("Datum der Nutzung")]
        [Required]
        DateTime Datum { get; set; }

        [MemberMetadata("Sachbearbeiter")]
        [StringLength(3)]
        [Sachbearbeiter]
        [Required]
        string Sachbearbeiter { get; set; }

        [MemberMetadata("Akt Id", IsVisible=false)]
        [Required]
        int AktId { get; set; }

        [MemberMetadata("Akt")]
        [Required]
        [Parent]
        IAkt Akt { get; set; }
    }
}
