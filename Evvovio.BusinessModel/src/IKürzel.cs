/*
 * Cached entity of short codes grouped by a hidden Art of up to five characters, with Read as its
 * default data right. Each entry has a Kurz code and a Text in German, English and Croatian, plus
 * an Erweiterung text.
 */
using Evvovio.Metadata.Attributes;
using Evvovio.Security;
using Evvovio.Security.Model;

namespace Evvovio.BusinessModel;

[Entity(IsCached = true)]
[TypeMetadata("Kürzel")]
[Lookup("de:Kurz", new string[] { "en:KurzEnglisch", "hr:KurzKroatisch" })]
[Lookup("de:Text", new string[] { "en:TextEnglisch", "hr:TextKroatisch" })]
[DefaultDataRights(DataAction.Read)]
public interface IKürzel
{
	[MemberMetadata("Id", IsVisible = false)]
	int Id { get; }

	[MemberMetadata("Art", IsVisible = false)]
	[StringLength(5)]
	string Art { get; set; }

	[MemberMetadata("Kurz")]
	[StringLength(8)]
	string Kurz { get; set; }

	[MemberMetadata("Text")]
	[StringLength(100)]
	string Text { get; set; }

	[MemberMetadata("Kurz Englisch")]
	[StringLength(8)]
	string KurzEnglisch { get; set; }

	[MemberMetadata("Text Englisch")]
	[StringLength(100)]
	string TextEnglisch { get; set; }

	[MemberMetadata("Kurz Kroatisch")]
	[StringLength(8)]
	string KurzKroatisch { get; set; }

	[MemberMetadata("Text Kroatisch")]
	[StringLength(100)]
	string TextKroatisch { get; set; }

	[MemberMetadata("Erweiterung")]
	[StringLength(250)]
	string Erweiterung { get; set; }
}
