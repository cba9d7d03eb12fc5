using System;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region IKVorerfassteLeistungFilter
    /// <summary>
    /// "Filter" für vorerfasste Leistungen
    /// Der Sachbearbeiter kann seine aktuellen und zusätzliche vorerfasste Leistungen aus seinem Posteingang wählen.
    /// Dabei wählt er über den Filter der bereits vorerfassten Leistung die
    /// auszugebenden vorerfassten Leistung aus.
    /// Der Filter besteht aus SB, Datum von und bis, sowie ein Flag, ob auch
    /// die schon einmal vom SB an der eigenen Akte ausgewählten
    /// vorerfassten Leistungen behalten werden sollen
    /// </summary>
    [Entity]
    [TypeMetadata("Vorerfasste Leistung Filter", PluralLabel = "Vorerfasste Leistung Filter")]
    public interface IVorerfassteLeistungFilter
    {
        /// <summary>
        /// Id
        /// </summary>
        [MemberMetadata("Id", IsVisible = false)]
        [Required]
        int Id { get; }

        /// <summary>
        /// Sachbearbeiter
        /// </summary>
        [MemberMetadata("Sachbearbeiter")]
        [StringLength(3)]
        [Sachbearbeiter]
        [Required]
        [Unique]
        string Sachbearbeiter { get; set; }

        /// <summary>
        /// flag to exclude valid detail-lines for this filter
        /// </summary>
        [MemberMetadata("Übertragene Leistungen ausblenden")]
        [Required]
        bool UebertrageneAusblenden { get; set; }

        /// <summary>
        /// Leistungsdatum von
        /// </summary>
        [MemberMetadata("Datum von")]
        DateTime? DatumVon { get; set; }

        /// <summary>
        /// Leistungsdatum bis
        /// </summary>
        [MemberMetadata("Datum bis")]
        DateTime? DatumBis { get; set; }

        /// <summary>
        /// Id des Akt-Filter
        /// </summary>
        [MemberMetadata("Akt Id", IsVisible = false)]
        int? AktId { get; set; }

        /// <summary>
        ///  Akt nur für Propagierung von CompanyRoot.At.Id ins Output-/UpdateModel
        /// </summary>
        [MemberMetadata("Akt")]
        IAkt Akt { get; set; }
    }
    #endregion
}
