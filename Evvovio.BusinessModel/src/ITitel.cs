using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region ...
    /// <summary>
    /// Business-Entity-Interface für Aktentitel
    /// </summary>
    [Entity]
    [TypeMetadata("Titel", PluralLabel="Titel")]
    public interface ITitel: IAktInhalt
    {
        /// <summary>
        /// Eindeutige Nummer
        /// </summary>
        [MemberMetadata("Zähler", IsVisible=false)]
        [Required]
        int Id { get; }

        /// <summary>
        /// Aktennummer
        /// </summary>
        [MemberMetadata("ANr", IsVisible=false)]
        int? AktId { get; set; }

        /// <summary>
        /// Akt des Titels
        /// </summary>
        [MemberMetadata("Akt")]
        [Parent]
        IAkt Akt { get; set; }
    }
    #endregion
}
