#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für Personenfelder.
    /// </summary>
    [ComplexType]
    [TypeMetadata("Personfelder")]
    public interface IPersonFelder
    {
        /// <summary>
        /// Gets or sets Freies TextFeld eins.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Feld 1")]
        string FreiesFeld1 { get; set; }

        /// <summary>
        /// Gets or sets Freies TextFeld zwei.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Feld 2")]
        string FreiesFeld2 { get; set; }

        /// <summary>
        /// Gets or sets Freies TextFeld drei.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Feld 3")]
        string FreiesFeld3 { get; set; }

        /// <summary>
        /// Gets or sets Freies TextFeld vier.
        /// </summary>
        [StringLength(250)]
        [MemberMetadata("Feld 4")]
        string FreiesFeld4 { get; set; }

        /// <summary>
        /// Gets or sets Freies TextFeld fünf.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Feld 5")]
        string FreiesFeld5 { get; set; }
    }
}
