/*
 * Declares a cached currency with Read as its default data right: a required three-character code
 * and name, an optional symbol and a base-currency flag.
 */
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel
{
    #region Währung
    [Entity(IsCached = true)]
    [DefaultDataRights(DataAction.Read)]
    [TypeMetadata("Währung", PluralLabel = "Währungen")]
    public interface IWährung
    {
        [MemberMetadata("Id", IsVisible = false)]
        int Id { get; }

        [MemberMetadata("Währung Kürzel")]
        [Required]
        [StringLength(3)]
        string WährungKürzel
        { get; set; }

        [MemberMetadata("Währungssymbol")]
        [StringLength(3)]
        string Währungssymbol
        { get; set; }

        [MemberMetadata("Bezeichnung")]
        [Required]
        [StringLength(50)]
        string Bezeichnung
        { get; set; }

        /// <summary>
        /// Nullable, so unset and false differ; the interface does not limit how many currencies
        /// set it.
        /// </summary>
        [MemberMetadata("Ist Basiswährung")]
        bool? IstBasisWährung
        { get; set; }
    }
    #endregion
}
