/*
 * Declares a payment as Akt content: a required get-only Id and an optional AktId with the Akt it
 * belongs to, marked Parent. It carries no payment data of its own.
 */
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region IZahlung

    [Entity]
    [TypeMetadata("Zahlung", PluralLabel = "Zahlungen")]
    public interface IZahlung : IAktInhalt
    {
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
        /// Akt der Zahlung
        /// </summary>
        [MemberMetadata("Akt")]
        [Parent]
        IAkt Akt { get; set; }
    }
    #endregion
}
