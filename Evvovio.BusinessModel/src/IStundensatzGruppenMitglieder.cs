/*
 * Declares, with Read as its default data right, one membership of a Sachbearbeiter in a
 * Stundensatz group given by GruppenNr, with an optional DatumVon to DatumBis period.
 */
using System;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region IStundensatzGruppenMitglied
    /// <summary>
    /// Business-Entity-Interface (read-only) für die Mitglieder einer Stundensatz-Gruppe 
    /// </summary>
    [Entity]
    [DefaultDataRights(DataAction.Read)]
    public interface IStundensatzGruppenMitglieder
    {
        [MemberMetadata("Zähler", IsVisible = false)]
        [Required]
        int Id { get; }

        /// <summary>
        /// A non-nullable int, so every membership carries a group number, unlike
        /// IStundensatz.GruppenNummer, which is int?.
        /// </summary>
        [MemberMetadata("Gruppennummer")]
        int GruppenNr { get; set; }

        [MemberMetadata("Sachbearbeiter")]
        [Sachbearbeiter]
        [StringLength(3)]
        string Sachbearbeiter { get; set; }

        [MemberMetadata("Datum von")]
        DateTime? DatumVon { get; set; }

        [MemberMetadata("Datum bis")]
        DateTime? DatumBis { get; set; }

    }
    #endregion
}
