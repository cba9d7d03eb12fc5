#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für die Statistik-Zusatzwerte eines Sachbearbeiters.
    /// </summary>
    [Entity]
    public interface ISachbearbeiterZusatz
    {
        /// <summary>
        /// Gets or sets die Auto-Seq ID dieses Zusatzwertes.
        /// </summary>
        [Required]
        [MemberMetadata("ID", IsVisible = false)]
        int Id { get; set; }

        /// <summary>
        /// Gets or sets der in dem Statistikmodul zugeordnete Bearbeiter.
        /// </summary>
        [Required]
        [Sachbearbeiter]
        [StringLength(3)]
        [MemberMetadata("SB")]
        string Sachbearbeiter { get; set; }

        /// <summary>
        /// Gets or sets die Art des zusätzlich angegebenen Wertes.
        /// </summary>
        [Required]
        [StringLength(50)]
        [MemberMetadata("Art")]
        string Art { get; set; }

        /// <summary>
        /// Gets or sets der in diesem Zusatzwert angegebene Wert, repräsentiert in dem für den jeweiligen Wert gültigen Typ.
        /// </summary>
        [MemberMetadata("Wert")]
        string Wert { get; set; }
    }
}
