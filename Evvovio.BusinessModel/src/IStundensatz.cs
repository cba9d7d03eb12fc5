/*
 * Describes an hourly-rate record for a Sachbearbeiter: optional links to an Akt, a Klient and a
 * group number, a start of validity, three amounts plus a separate StundensatzBetrag, a currency,
 * Fachgebiet, Standort and a billable flag. Its default data right is Read, and every value member
 * is either nullable or a string, so any of them may be unset.
 */
using System;
using Evvovio.Metadata.Attributes;

using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    /// <summary>
    /// Business-Entity-Interface (read-only) für Stundensätze für Sachbearbeiter 
    /// </summary>
    [Entity]
    [DefaultDataRights(DataAction.Read)]
    public interface IStundensatz
    {
        /// <summary>
        /// Only Id lacks a setter, so it cannot be assigned through this interface.
        /// </summary>
        [MemberMetadata("Zähler", IsVisible = false)]
        [Required]
        int Id { get; }

        int? AktId { get; set; }

        int? KlientId { get; set; }

        [MemberMetadata("Sachbearbeiter")]
        [Sachbearbeiter]
        [StringLength(3)]
        string Sachbearbeiter { get; set; }

        [DateTime(DateTimeType.DateTime)]
        DateTime? GültigAb { get; set; }

        [MemberMetadata("Betrag 1")]
        decimal? Betrag1 { get; set; }

        [MemberMetadata("Betrag 2")]
        decimal? Betrag2 { get; set; }

        [MemberMetadata("Betrag 3")]
        decimal? Betrag3 { get; set; }

        [MemberMetadata("Währung")]
        [StringLength(3)]
        string Währung { get; set; }

        [MemberMetadata("BearbeitungsInfo")]
        IBearbeitungsInfo BearbeitungsInfo { get; set; }

        [MemberMetadata("Stundensatz")]
        decimal? StundensatzBetrag { get; set; }

        [MemberMetadata("Fachgebiet")]
        [StringLength(4)]
        string Fachgebiet { get; set; }

        [MemberMetadata("Standort")]
        [StringLength(10)]
        string Standort { get; set; }

        int? GruppenNummer { get; set; }

        [MemberMetadata("Verrechenbar")]
        bool? IstVerrechenbar { get; set; }


    }
}
