using System;
using System.Collections.Generic;
using Evvovio.Metadata;
using Evvovio.Security;
using Evvovio.Security.Model;
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel
{
    #region Termin
    /// <summary>
    /// Business-Entity-Interface für Termine
    /// </summary>
    [Entity(IsDispatched = true)]
    [TypeMetadata("Termin", PluralLabel="Termine")]
    public interface ITermin: IAktInhalt
    {
        #region Properties
        /// <summary>
        /// Eindeutige Nummer
        /// </summary>
        [MemberMetadata("Zähler", IsVisible = false)]
        [Required]
        int Id { get; }

        /// <summary>
        /// Aktennummer
        /// </summary>
        [MemberMetadata("ANr", IsVisible = false)]
        int? AktId { get; set; }

        /// <summary>
        /// Termin des Aktes
        /// </summary>
        [MemberMetadata("Akt")]
        [Parent]
        IAkt Akt { get; set; }

        /// <summary>
        /// Datum
        /// </summary>
        [MemberMetadata("Datum")]
        DateTime? Datum { get; set; }

        /// <summary>
        /// Zeit von wann bis wann
        /// </summary>
        [MemberMetadata("Zeit", Description = "Startzeit des Termins")]
        [DateTime(type: DateTimeType.Time, BaseDate = BaseDate.Fixed)]
        DateTime? Zeit { get; set; }

        /// <summary>
        /// Zusätzlich Dauer des Termins
        /// </summary>
        [MemberMetadata("Dauer")]
        TimeSpan? Dauer { get; set; }



        /// <summary>
        /// Zeit and Ende both use a fixed base date, so only their time part carries meaning; Dauer
        /// is stored separately.
        /// </summary>
        [MemberMetadata("Ende", Description = "Der Termin endet zu dieser Zeit")]
        [DateTime(type: DateTimeType.Time, BaseDate = BaseDate.Fixed)]
        DateTime? Ende { get; set; }

        /// <summary>
        /// Sender, der den Termin erfasst hat
        /// </summary>
        [MemberMetadata("Sender")]
        [Sachbearbeiter]
        [StringLength(3)]
        string Sender { get; set; }

        /// <summary>
        /// Sachbearbeiter des Termins
        /// </summary>
        [MemberMetadata("Sachbearbeiter")]
        [Sachbearbeiter]
        [StringLength(3)]
        string Sachbearbeiter { get; set; }

        /// <summary>
        /// Person
        /// </summary>
        [MemberMetadata("Person")]
        [StringLength(50)]
        string Person { get; set; }

        /// <summary>
        /// Betreff
        /// </summary>
        [MemberMetadata("Betreff")]
        [StringLength(100)]
        string Betreff { get; set; }

        /// <summary>
        /// Memo (Text)
        /// </summary>
        [MemberMetadata("Memo")]
        [StringFormat(StringFormat.LongText)]
        string Memo { get; set; }

        /// <summary>
        /// Kürzel einer Terminart
        /// </summary>
        [MemberMetadata("Art")]

        [Required(ApplyToSchema = false)]
        TerminArt? Art { get; set; }

        /// <summary>
        /// erledigt?
        /// </summary>
        [MemberMetadata("Erledigt")]
        [Required(ApplyToSchema = false, ValidationLevel = ValidationLevel.Error)]
        bool? IstErledigt { get; set; }

        /// <summary>
        /// geschützt?
        /// </summary>
        [MemberMetadata("Geschützt")]
        [Required(ApplyToSchema = false, ValidationLevel = ValidationLevel.Error)]
        bool? IstGeschützt { get; set; }

        /// <summary>
        /// frei belegbarer Marker (1 Zeichen)
        /// </summary>
        [MemberMetadata("Flag")]
        [StringLength(1)]
        string Flag { get; set; }

        /// <summary>
        /// Alarmzeit des Termins.
        /// </summary>
        [MemberMetadata("Alarm")]
        TimeSpan? Alarm { get; set; }



        /// <summary>
        /// ungelesen?
        /// </summary>
        bool? IstUngelesen { get; set; }

        /// <summary>
        /// Wann wurde der Termin von wem bearbeitet
        /// </summary>
        [MemberMetadata("Bearbeitungs Info")]
        IBearbeitungsInfo BearbeitungsInfo { get; }

        /// <summary>
        /// Nummer für die Ruftaste.
        /// </summary>
        [MemberMetadata("Tag")]
        int? Tag { get; set; }

        /// <summary>
        /// TeilaktPfad is limited to 255 characters and hidden in the user interface.
        /// </summary>
        [MemberMetadata("Pfad", IsVisible = false)]
        [StringLength(255)]
        string TeilaktPfad { get; set; }

        /// <summary>
        /// DokumentId has no setter, so the link changes only by assigning Dokument.
        /// </summary>
        [MemberMetadata("Dokument", IsVisible = false)]
        int? DokumentId { get; }

        IDokument Dokument { get; set; }

        /// <summary>
        /// TerminDokumente has only a getter, so the collection is edited in place and never
        /// replaced.
        /// </summary>
        ICollection<ITerminDokument> TerminDokumente { get; }

        /// <summary>
        /// Status holds at most 8 characters.
        /// </summary>
        [MemberMetadata("Status")]
        [StringLength(8)]
        string Status { get; set; }
        #endregion
    }
    #endregion
}
