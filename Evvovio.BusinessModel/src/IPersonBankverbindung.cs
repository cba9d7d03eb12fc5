#pragma warning disable 1591

namespace Evvovio.BusinessModel
{
    using Evvovio.Core.ComponentModel;
    using Evvovio.Metadata.Attributes;

    /// <summary>
    /// Der Datentyp für die Bankverbindungen einer Person.
    /// </summary>
    [Entity]
    [TypeMetadata("Person Bankverbindung", PluralLabel = "Person Bankverbindungen")]
    [DefaultSortKey(nameof(PersonId))]
    public interface IPersonBankverbindung
    {
        /// <summary>
        /// Gets die ID dieser Bankverbindung.
        /// </summary>
        [Required]
        [MemberMetadata("Id", IsVisible = false)]
        int Id { get; }

        /// <summary>
        /// Gets or sets die Person, zu der diese Bankverbindung gehört.
        /// </summary>
        [Owner]
        [MemberMetadata("Person")]
        IPerson Person { get; set; }

        /// <summary>
        /// Gets or sets die Id der Person, zu der diese Bankverbindung gehört.
        /// </summary>
        [MemberMetadata("Person Id", IsVisible = false)]
        int? PersonId { get; set; }

        /// <summary>
        /// Gets or sets the zum manuellen Gruppieren und/oder Sortieren verwendete Reihung.
        /// </summary>
        [MemberMetadata("Reihung")]
        short? Reihung { get; set; }

        /// <summary>
        /// Gets or sets der Name der Bank bzw. Banknebenstelle, unter der auf das Konto abgestellt wird.
        /// </summary>
        [StringLength(35)]
        [MemberMetadata("Bank")]
        string Bank { get; set; }

        /// <summary>
        /// Gets or sets die Bankleitzahl in Numerikformat.
        /// </summary>
        [MemberMetadata("Blz")]
        int? Blz { get; set; }

        /// <summary>
        /// Gets or sets die für die Bank gültige Kontonummer.
        /// </summary>
        [StringLength(25)]
        [MemberMetadata("Konto")]
        string Konto { get; set; }

        /// <summary>
        /// Gets or sets eine kurze Zusatzbeschreibung zu dieser Bankverbindung.
        /// </summary>
        /// <remarks>
        /// Sie wird zur Anzeige der Bankverbindung verwendet.
        /// </remarks>
        [StringLength(50)]
        [MemberMetadata("Bemerkung")]
        string Bemerkung { get; set; }

        /// <summary>
        /// Gets or sets die für die Debitoren- und Kreditorenkonten im Buchhaltungssystem verwendete Bankverbindung.
        /// </summary>
        /// <remarks>
        /// Während im SWIFT-System gültige IBAN/BIC-Kombinationen erwartet werden, kann hier auch ein Buchhaltungssystemschlüssel angegeben werden.
        /// </remarks>
        [StringLength(10)]
        [MemberMetadata("BhKurz")]
        string BhKurz { get; set; }

        /// <summary>
        /// Gets or sets die IBAN bzw. anderer Kontonummerformat mit eingeschlossener Bankleitzahl.
        /// </summary>
        [StringLength(34)]
        [MemberMetadata("Iban")]
        Iban Iban { get; set; }

        /// <summary>
        /// Gets or sets die SWIFT-Bankidentifikationsnummer bzw. dem BIC der Bank, die diese Kontonummer liefert.
        /// </summary>
        [StringLength(11)]
        [MemberMetadata("Bic")]
        string Bic { get; set; }
    }
}
