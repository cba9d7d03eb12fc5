#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;
    using Evvovio.Security;
    using Evvovio.Security.Model;

    /// <summary>
    /// Datentyp für die Standorte.
    /// </summary>
    [Entity(IsCached = true)]
    [TypeMetadata("Standort", PluralLabel = "Standorte")]
    [DefaultDataRights(DataAction.Read)]
    public interface IStandort
    {
        /// <summary>
        /// Gets die ID des Standortes.
        /// </summary>
        [MemberMetadata("Id", IsVisible = false)]
        int Id { get; }

        /// <summary>
        /// Gets or sets der Name des Standortes.
        /// </summary>
        [Required]
        [StringLength(10)]
        string Name { get; set; }

        /// <summary>
        /// Gets or sets der ISO-Code des Landes für den Standort.
        /// </summary>
        [Required]
        [MemberMetadata("ISO")]
        [StringLength(3)]
        string ISO { get; set; }

        /// <summary>
        /// Gets or sets das Postleitzahl/Stadt bzw. Name des Ortes des Standortes.
        /// </summary>
        [Required]
        [MemberMetadata("Stadt")]
        [StringLength(80)]
        string Stadt { get; set; }

        /// <summary>
        /// Gets or sets die Firma dieses Standortes.
        /// </summary>
        [Required]
        [MemberMetadata("Firma")]
        [StringLength(80)]
        string Firma { get; set; }

        /// <summary>
        /// Gets or sets der Office/2. Unterzeile von der Adresse.
        /// </summary>
        [Required]
        [MemberMetadata("Office")]
        [StringLength(10)]
        string Office { get; set; }

        /// <summary>
        /// Gets or sets die Standardsprache dieses Standortes.
        /// </summary>
        [Required]
        [MemberMetadata("Sprache")]
        [Kürzel("LangA", "Kurz")]
        int Sprache { get; set; }

        /// <summary>
        /// Gets or sets die Standardwährung dieses Standortes.
        /// </summary>
        [Required]
        [MemberMetadata("Währung")]
        [StringLength(3)]
        [References(typeof(IWährung), nameof(IWährung.WährungKürzel))]
        string Währung { get; set; }

        /// <summary>
        /// Gets or sets der Controllingkreis dieses Standortes.
        /// </summary>
        [Required]
        [MemberMetadata("Controlling")]
        [StringLength(10)]
        string Controlling { get; set; }
    }
}
