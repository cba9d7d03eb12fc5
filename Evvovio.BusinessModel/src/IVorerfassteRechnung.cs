/*
 * Models a pre-entered invoice held in an Akt through IAktInhalt. It carries receipt data (date,
 * description, internal and external receipt numbers, a document string), two approval steps each
 * with a date and a Sachbearbeiter, reporting and payment dates, an optional Leistung link, and
 * the collection of cash outlays it owns. No member carries Required, so the interface itself
 * demands none of them.
 */
using System;
using System.Collections.Generic;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region IKVorerfassteRechnung
    /// <summary>
    /// Vorerfasste Rechnung.
    /// Ist innerhalb einer Akte verfügbar.
    /// </summary>
    [Entity]
    [TypeMetadata("Vorerfasste Rechnung", PluralLabel = "Vorerfasste Rechnungen")]
    public interface IVorerfassteRechnung : IAktInhalt
    {
        /// <summary>
        /// Id der vorerfassten Rechnung
        /// </summary>
        [MemberMetadata("Id", IsVisible = false)]
        int Id { get; }

        /// <summary>
        /// Id des Aktes der vorerfassten Rechnung
        /// </summary>
        [MemberMetadata("Akt Id", IsVisible = false)]
        int? AktId { get; set; }

        /// <summary>
        /// Unlike ITermin and IZahlung, Akt has no Parent attribute here, although this type
        /// implements IAktInhalt as they do.
        /// </summary>
        [MemberMetadata("Akt")]
        IAkt Akt { get; set; }

        /// <summary>
        /// Declared as a date without a time of day.
        /// </summary>
        [MemberMetadata("Datum")]
        [DateTime(DateTimeType.Date)]
        DateTime? BelegDatum { get; set; }

        [MemberMetadata("Bezeichnung")]
        [StringLength(250)]
        string Bezeichnung { get; set; }

        /// <summary>
        /// The label InterneErNr and the member name InternerBeleg differ, so search for both.
        /// </summary>
        [MemberMetadata("InterneErNr")]
        [StringLength(50)]
        string InternerBeleg { get; set; }

        [MemberMetadata("Externer Beleg")]
        [StringLength(50)]
        string ExternerBeleg { get; set; }

        /// <summary>
        /// A plain string of up to 250 characters, not an IDokument reference as in ITermin.
        /// </summary>
        [MemberMetadata("Dokument")]
        [StringLength(250)]
        string Dokument { get; set; }

        /// <summary>
        /// IstIntern, IstAbgelehnt and IstNichtVerrechenbar are nullable, so each has three states:
        /// true, false and unset.
        /// </summary>
        [MemberMetadata("Intern")]
        bool? IstIntern { get; set; }

        [MemberMetadata("Abgelehnt")]
        bool? IstAbgelehnt { get; set; }

        /// <summary>
        /// Each Instanz pairs an approval date with a Sachbearbeiter; the interface neither forces
        /// both to be set together nor orders Instanz 2 after Instanz 1.
        /// </summary>
        [MemberMetadata("Freigabedatum Instanz 1")]
        [DateTime(DateTimeType.Date)]
        DateTime? Instanz1FreigegebenAm { get; set; }

        [MemberMetadata(" SB-Kürzel Instanz 1")]
        [StringLength(3)]
        [Sachbearbeiter]
        string Instanz1Sachbearbeiter { get; set; }

        [MemberMetadata("Freigabedatum Instanz 2")]
        [DateTime(DateTimeType.Date)]
        DateTime? Instanz2FreigegebenAm { get; set; }

        [MemberMetadata("SB-Kürzel Instanz 2")]
        [StringLength(3)]
        [Sachbearbeiter]
        string Instanz2Sachbearbeiter { get; set; }

        [MemberMetadata("Gemeldet am")]
        [DateTime(DateTimeType.Date)]
        DateTime? GemeldetAm { get; set; }

        [MemberMetadata("Bezahlt am")]
        [DateTime(DateTimeType.Date)]
        DateTime? BezahltAm { get; set; }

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
        /// Negated sense: true means not billable, the inverse of IStundensatz.IstVerrechenbar.
        /// </summary>
        [MemberMetadata("Nicht Verrechenbar")]
        bool? IstNichtVerrechenbar { get; set; }

        /// <summary>
        /// Get-only here, while IStundensatz exposes a setter for BearbeitungsInfo.
        /// </summary>
        [MemberMetadata("BearbeitungsInfo")]
        IBearbeitungsInfo BearbeitungsInfo { get; }

        /// <summary>
        /// optionaler kommentierender Text
        /// </summary>
        [MemberMetadata("Bemerkung")]
        [StringFormat(StringFormat.LongText)]
        string Bemerkung { get; set; }

        [MemberMetadata("Standort")]
        [StringLength(10)]
        string Standort { get; set; }

        /// <summary>
        /// Get-only, so through this interface outlays are added or removed on the existing
        /// collection, never by assigning a new one; IsOwner here matches the Owner mark on
        /// IVorerfassteBarauslagen.Rechnung.
        /// </summary>
        [MemberMetadata("Erfasste Barauslagen", IsOwner = true)]
        ICollection<IVorerfassteBarauslagen> VorerfassteBarauslagen { get; }
    }
    #endregion
}
