/*
 * Declares an editable setting record: an Art, a Sachbearbeiter and an unbounded string Wert.
 */
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region IVorgabe
    /// <summary>
    /// Business-Entity-Interface für Vorgaben.
    /// </summary>
    [Entity]
    [DefaultDataRights(DataAction.ReadEdit)]
    [TypeMetadata("Vorgabe")]
    public interface IVorgabe
    {
        [MemberMetadata("Id", IsVisible = false)]
        int Id { get; }

        [MemberMetadata("Art")]
        [StringLength(20)]
        string Art { get; set; }

        /// <summary>
        /// Thirty characters and no Sachbearbeiter attribute, unlike the three-character
        /// Sachbearbeiter fields elsewhere.
        /// </summary>
        [MemberMetadata("Sachbearbeiter")]
        [StringLength(30)]
        string Sachbearbeiter { get; set; }

        [MemberMetadata("Wert")]
        string Wert { get; set; }
    };
    #endregion
}
