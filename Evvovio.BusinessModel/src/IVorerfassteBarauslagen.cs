/*
 * Declares one pre-entered cash outlay: the IVorerfassteRechnung that owns it, reached through
 * RechnungId, a required amount and VAT rate, and an optional three-character Kürzel declared as
 * referencing IListeBarauslagen.BarauslagenKürzel with AllowCustomValue set. The items in
 * IVorerfassteRechnung.VorerfassteBarauslagen are of this type.
 */
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region IKVorerfassteBarauslagen
    /// <summary>
    /// Vorerfasste Barauslagen
    /// </summary>
    [Entity]
    [TypeMetadata("Vorerfasste Barauslage", PluralLabel = "Vorerfasste Barauslagen")]
    public interface IVorerfassteBarauslagen
    {
        /// <summary>
        /// Id der Barauslage
        /// </summary>
        [MemberMetadata("Id Barauslage", IsVisible = false)]
        int Id { get; }

        /// <summary>
        /// Vorerfasste Rechnung/Honorarnote/Leistung
        /// </summary>
        [MemberMetadata("Rechnungs Id", IsVisible = false)]
        int RechnungId { get; set; }

        /// <summary>
        /// Vorerfasste Rechnung/Honorarnote/Leistung
        /// </summary>
        [MemberMetadata("Rechnung")]
        [Required]
        [Owner]
        IVorerfassteRechnung Rechnung { get; set; }

        /// <summary>
        /// Required and non-nullable, so an outlay always has an amount, and zero is the only way
        /// to record none.
        /// </summary>
        [MemberMetadata("Betrag")]
        [Required]
        decimal Betrag { get; set; }

        /// <summary>
        /// Also required and non-nullable; the interface does not fix whether the rate is a
        /// percentage or a fraction.
        /// </summary>
        [MemberMetadata("USt Satz")]
        [Required]
        decimal UStSatz { get; set; }

        /// <summary>
        /// Barauslage Kürzel
        /// </summary>
        [MemberMetadata("Barauslagen Kürzel")]
        [StringLength(3)]
        [References(aggregateType: typeof(IListeBarauslagen), nameof(IListeBarauslagen.BarauslagenKürzel), AllowCustomValue = true)]
        string BarauslagenKürzel { get; set; }
    }
    #endregion
}
