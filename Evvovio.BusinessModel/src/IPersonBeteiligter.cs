#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für Beteiligte zu einer Person.
    /// </summary>
    [Entity]
    [TypeMetadata("Personbeteiligter", PluralLabel = "Personbeteiligte")]
    public interface IPersonBeteiligter
    {
        /// <summary>
        /// Gets die ID dieses Beteiligten.
        /// </summary>
        [Required]
        [MemberMetadata("Zähler", IsVisible = false)]
        int Id { get; }

        /// <summary>
        /// Gets or sets die als primär geltende Person zu dieser Beziehung.
        /// </summary>
        [Owner]
        [MemberMetadata("Person")]
        IPerson Person { get; set; }

        /// <summary>
        /// Gets or sets die ID der als primär geltenden Person.
        /// </summary>
        [MemberMetadata("Person Id", IsVisible = false)]
        int PersonId { get; set; }

        /// <summary>
        /// Gets or sets die als sekundär geltende Person zu dieser Beziehung.
        /// </summary>
        [MemberMetadata("Beteiligter")]
        IPerson Beteiligter { get; set; }

        /// <summary>
        /// Gets or sets die ID der als sekundär geltenden Person.
        /// </summary>
        [MemberMetadata("Beteiligter Id", IsVisible = false)]
        int? BeteiligterId { get; set; }

        /// <summary>
        /// Gets or sets die Funktion, die die sekundär geltende Person in Bezug auf die primäre spielt.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Funktion")]
        string Funktion { get; set; }

        /// <summary>
        /// Gets or sets a brief info about this person related to another person.
        /// </summary>
        [StringLength(255)]
        [MemberMetadata("Bemerkung")]
        string Bemerkung { get; set; }
    }
}
