using System;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region IKVorerfassteZeit
    /// <summary>
    /// Vorerfasste Zeit des Sachbearbeiters.
    /// Vorerfasste Zeiten sind getrennt nach vorerfassten Leistungen.
    /// </summary>
    [Entity]
    [TypeMetadata("Vorerfasste Zeit", PluralLabel = "Vorerfasste Zeiten")]
    public interface IVorerfassteLeistungZeit
    {
        /// <summary>
        /// Id der vorerfassten Zeit
        /// </summary>
        [MemberMetadata("Id vorerfasste Zeit", IsVisible = false)]
        [Required]
        int Id { get; }

        /// <summary>
        /// Id vorerfasste Leistung
        /// </summary>
        [MemberMetadata("VorerfassteLeistungId", IsVisible = false)]
        [Required]
        int VorerfassteLeistungId { get; set; }

        /// <summary>
        /// Zeit zu vorerfasster Leistung
        /// </summary>
        [MemberMetadata("Vorerfasste Leistung")]
        [Required]
        IVorerfassteLeistung VorerfassteLeistung { get; set; }

        /// <summary>
        /// Startzeit der Zeitaufzeichnung für vorerfasste Leistung
        /// </summary>
        [MemberMetadata("Startzeit")]
        [Required]
        DateTime Startzeit { get; set; }

        /// <summary>
        /// Endzeit is nullable: a time without an end is still running, while Startzeit is always
        /// set.
        /// </summary>
        [MemberMetadata("Endzeit")]
        DateTime? Endzeit { get; set; }
    }
    #endregion
}
