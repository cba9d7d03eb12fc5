#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für Kontaktinformationen einer Person.
    /// </summary>
    [Entity]
    [TypeMetadata("Person Kontakt", PluralLabel = "Person Kontakte")]
    [DefaultSortKey(nameof(PersonId))]
    public interface IPersonKontakt
    {
        /// <summary>
        /// Gets die ID dieses Kontakts.
        /// </summary>
        [Required]
        [MemberMetadata("ID", IsVisible = false)]
        int Id { get; }

        /// <summary>
        /// Gets or sets die Person, zu der dieser Kontakt gehört.
        /// </summary>
        [Owner]
        [MemberMetadata("Person")]
        IPerson Person { get; set; }

        /// <summary>
        /// Gets or sets die Id der Person, zu der dieser Kontakt gehört.
        /// </summary>
        [MemberMetadata("Person Id", IsVisible = false)]
        int? PersonId { get; set; }

        /// <summary>
        /// Gets or sets the zum manuellen Gruppieren und/oder Sortieren verwendete Reihung.
        /// </summary>
        [MemberMetadata("Reihung")]
        short? Reihung { get; set; }

        /// <summary>
        /// Gets or sets die von diesem Kontakt verwendete Kommunikationsart.
        /// </summary>
        [Normal("Telef", "Text", AllowCustomValue = true)]
        [StringLength(15)]
        [MemberMetadata("Art")]
        string Art { get; set; }

        /// <summary>
        /// Gets or sets a brief info about this contact telephone number or email address.
        /// </summary>
        [StringLength(50)]
        [MemberMetadata("Bemerkung")]
        string Bemerkung { get; set; }

        /// <summary>
        /// Gets or sets die Telefonnummer bzw. Emailadresse dieses Kontaktes.
        /// </summary>
        [StringLength(255)]
        [MemberMetadata("Telefonnummer oder email adresse")]
        string TelefonnummerOderAdresse { get; set; }

        /// <summary>
        /// Gets or sets den Sortierindex für diesen Kontakt.
        /// </summary>
        [StringLength(25)]
        [MemberMetadata("Telefonnummer oder email adresse index")]
        string TelefonnummerOderAdresseIndex { get; set; }
    }
}
