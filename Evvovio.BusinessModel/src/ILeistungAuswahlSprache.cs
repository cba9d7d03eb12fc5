/*
 * Holds a language-specific Honorar text for a Leistung Kürzel: each row pairs a required Kürzel
 * with a required Sprache number and a text. The type is cached and readable by default.
 */
using System.Linq.Expressions;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;
using Evvovio.Validation;
using Evvovio.Core;

namespace Evvovio.BusinessModel
{
    [TypeMetadata("ListeLAuswahlLang")]
    [Entity(IsCached=true)]
    [DefaultDataRights(DataAction.Read)]
    public interface ILeistungAuswahlSprache
    {
        [MemberMetadata("Id", IsVisible=false)]
        int Id { get; }

        [MemberMetadata("Kürzel", IsVisible=false)]
        [StringLength(10)]
        [Required]
        [Kürzel("LangA", "Kurz")]
        string Kürzel { get; set; }

        [MemberMetadata("Sprache")]
        [Required]
        int Sprache { get; set; }

        [MemberMetadata("Honorar Text")]
        [StringLength(100)]
        string HonorarText { get; set; }
    }
}
