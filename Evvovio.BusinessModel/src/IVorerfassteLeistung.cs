using System;
using System.Collections.Generic;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region IKVorerfassteLeistung
    /// <summary>
    /// Vorerfasste Leistung des Sachbearbeiters.
    /// Ist innerhalb einer Akte verfügbar.
    /// </summary>
    [Entity]
    [TypeMetadata("Vorerfasste Leistung", PluralLabel = "Vorerfasste Leistungen")]
    public interface IVorerfassteLeistung
    {
        /// <summary>
        /// Id der vorerfassten Leistung
        /// </summary>
        [MemberMetadata("Id", IsVisible = false)]
        [Required]
        int Id { get; }

        /// <summary>
        /// Sachbearbeiter für den die Honorarposition vorerfasst wird
        /// </summary>
        [MemberMetadata("Sachbearbeiter")]
        [StringLength(3)]
        [Sachbearbeiter]
        [Required]
        string Sachbearbeiter { get; set; }

        /// <summary>
        /// Vorerfasste Zeit an den Akt gebunden?
        /// </summary>
        [MemberMetadata("Akt Id", IsVisible = false)]
        int? AktId { get; set; }

        /// <summary>
        ///  Akt nur für Propagierung von CompanyRoot.At.Id ins Output-/UpdateModel
        /// </summary>
        [MemberMetadata("Akt")]
        IAkt Akt { get; set; }

        /// <summary>
        /// LKurz holds at most 10 characters and is not required, unlike Sachbearbeiter and Datum.
        /// </summary>
        [MemberMetadata("Leistung")]
        [StringLength(10)]
        string LKurz { get; set; }

        /// <summary>
        /// Datum der vorerfassten Leistung
        /// </summary>
        [MemberMetadata("Datum")]
        [Required]
        DateTime Datum { get; set; }

        /// <summary>
        /// Durch einen Timer wird die Zeit im XSD in Minuten gezählt.
        /// </summary>
        [MemberMetadata("Zeit")]
        int? Zeit { get; set; }

        /// <summary>
        /// Nicht verrechenbare Zeit in Minuten
        /// </summary>
        [MemberMetadata("Zeit nicht verrechenbar")]
        int? ZeitNichtVerrechenbar { get; set; }

        /// <summary>
        /// Betreff der vorerfassten Leistung, bzw Detailsicht der Honorarnote (auch nur 250 Zeichen)
        /// Soll an die erfasste Position propagiert werden.
        /// </summary>
        [MemberMetadata("Betreff")]
        [StringLength(250)]
        string Betreff { get; set; }

        /// <summary>
        /// Memo is long text with no length limit, unlike Betreff, which is capped at 250
        /// characters.
        /// </summary>
        [MemberMetadata("Memo")]
        [StringFormat(StringFormat.LongText)]
        string Memo { get; set; }

        /// <summary>
        /// Id der Leistung
        /// </summary>
        [MemberMetadata("Leistung Id", IsVisible = false)]
        int? LeistungId { get; set; }

        /// <summary>
        ///  Leistung Owner um die Auslagen auf der Honorarnote verwalten zu können
        /// </summary>
        [MemberMetadata("Leistung")]
        ILeistung Leistung { get; set; }

        /// <summary>
        /// geschwindigkeitsbedingte Erweiterung. 
        /// Im ursprünglichen BusinessModel sind Filter darüber vorhanden, ob eine vorerfasste Leistung in die Zeiterfassung geholt werden kann.
        /// </summary>
        [MemberMetadata("Zeitaufzeichnung aktiv für vorerfasste Leistung")]
        bool Aktiv { get; set; }

        /// <summary>
        /// geschwindigkeitsbedingte Erweiterung. Im ursprünglichen BusinessModel sind Filter darüber vorhanden, ob eine vorerfasste Leistung detailliert angezeigt wird.
        /// </summary>
        [MemberMetadata("Detailansicht zur vorerfassten Leistung")]
        bool Detailansicht { get; set; }

        /// <summary>
        /// There is only a getter, so times are added to this collection; each time belongs to
        /// exactly one vorerfasste Leistung through the required back reference.
        /// </summary>
        [MemberMetadata("Vorerfasste Zeiten zur vorerfassten Leistung")]
        ICollection<IVorerfassteLeistungZeit> Zeiten { get; }
    }
    #endregion
}
