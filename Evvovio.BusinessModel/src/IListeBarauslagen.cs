/*
 * Lists the kinds of Barauslagen, each under a required 3-character BarauslagenKürzel marked
 * Unique, with a description, a USt rate, an amount, two flags, an English text and an ISO field.
 * The type is cached and readable by default.
 */
using System.Linq.Expressions;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    /// <summary>
    /// Liste aller Barauslagenarten.
    /// </summary>
    [TypeMetadata("Liste Barauslagen")]
    [Entity(IsCached=true)]
    [DefaultDataRights(DataAction.Read)]
    public interface IListeBarauslagen
    {
        [MemberMetadata("Zähler", IsVisible=false)]
        int Id { get; }

        [MemberMetadata("Barauslagen Kürzel")]
        [StringLength(3)]
        [Unique]
        [Required]
        string BarauslagenKürzel { get; set; }

        [MemberMetadata("Barauslagen Beschreibung")]
        [StringLength(50)]
        string BarauslagenBeschreibung { get; set; }

        [MemberMetadata("UStSatz")]
        decimal? UStSatz { get; set; }

        [MemberMetadata("gerichtlich Ansprechbar")]
        bool? IstGerichtlichAnsprechbar { get; set; }

        [MemberMetadata("Betrag")]
        decimal? Betrag { get; set; }

        [MemberMetadata("Durchlaufer")]
        bool? IstDurchlaufer { get; set; }

        [MemberMetadata("Übersetzung Englisch")]
        [StringLength(50)]
        string ÜbersetzungEnglisch { get; set; }

        [MemberMetadata("ISO")]
        [StringLength(3)]
        string ISO { get; set; }
    }
}
