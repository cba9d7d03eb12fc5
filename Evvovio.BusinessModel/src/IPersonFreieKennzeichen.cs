#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für freie Personenkennzeichen.
    /// </summary>
    [ComplexType]
    [TypeMetadata("Freie Person-Kennzeichenfelder")]
    public interface IPersonFreieKennzeichen
    {
        /// <summary>
        /// Gets or sets von Evvovio frei belegbare Feld.
        /// </summary>
        [StringLength(3)]
        [MemberMetadata("Freies Kennzeichen 1")]
        string Kennzeichen1 { get; set; }

        /// <summary>
        /// Gets or sets von Evvovio frei belegbare Feld.
        /// </summary>
        [StringLength(3)]
        [MemberMetadata("Freies Kennzeichen 2")]
        string Kennzeichen2 { get; set; }

        /// <summary>
        /// Gets or sets von Evvovio frei belegbare Feld.
        /// </summary>
        [StringLength(3)]
        [MemberMetadata("Freies Kennzeichen 3")]
        string Kennzeichen3 { get; set; }

        /// <summary>
        /// Gets or sets von Evvovio frei belegbare Feld.
        /// </summary>
        [StringLength(3)]
        [MemberMetadata("Freies Kennzeichen 4")]
        string Kennzeichen4 { get; set; }

        /// <summary>
        /// Gets or sets von Evvovio frei belegbare Feld.
        /// </summary>
        [StringLength(3)]
        [MemberMetadata("Freies Kennzeichen 5")]
        string Kennzeichen5 { get; set; }

        /// <summary>
        /// Gets or sets von Evvovio frei belegbare Feld.
        /// </summary>
        [StringLength(3)]
        [MemberMetadata("Freies Kennzeichen 6")]
        string Kennzeichen6 { get; set; }

        /// <summary>
        /// Gets or sets von Evvovio frei belegbare Feld.
        /// </summary>
        [StringLength(3)]
        [MemberMetadata("Freies Kennzeichen 7")]
        string Kennzeichen7 { get; set; }

        /// <summary>
        /// Gets or sets von Evvovio frei belegbare Feld.
        /// </summary>
        [StringLength(3)]
        [MemberMetadata("Freies Kennzeichen 8")]
        string Kennzeichen8 { get; set; }
    }
}
