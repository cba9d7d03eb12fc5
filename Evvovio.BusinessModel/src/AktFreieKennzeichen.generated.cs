/*
 * Declares a complex type with nine free flag fields, Kennzeichen1 to Kennzeichen9. Each is
 * labelled "Freies Kennzeichen" with its number and holds at most three characters.
 */
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

[ComplexType]
[TypeMetadata("Freie Akt-Kennzeichenfelder")]
public interface IAktFreieKennzeichen
{
	/// <summary>
	/// All nine properties share one shape, so a tenth would repeat this pattern with the next
	/// number in both name and label.
	/// </summary>
	[MemberMetadata("Freies Kennzeichen 1")]
	[StringLength(3)]
	string Kennzeichen1 { get; set; }
	[MemberMetadata("Freies Kennzeichen 2")]
	[StringLength(3)]
	string Kennzeichen2 { get; set; }
	[MemberMetadata("Freies Kennzeichen 3")]
	[StringLength(3)]
	string Kennzeichen3 { get; set; }
	[MemberMetadata("Freies Kennzeichen 4")]
	[StringLength(3)]
	string Kennzeichen4 { get; set; }
	[MemberMetadata("Freies Kennzeichen 5")]
	[StringLength(3)]
	string Kennzeichen5 { get; set; }
	[MemberMetadata("Freies Kennzeichen 6")]
	[StringLength(3)]
	string Kennzeichen6 { get; set; }
	[MemberMetadata("Freies Kennzeichen 7")]
	[StringLength(3)]
	string Kennzeichen7 { get; set; }
	[MemberMetadata("Freies Kennzeichen 8")]
	[StringLength(3)]
	string Kennzeichen8 { get; set; }
	[MemberMetadata("Freies Kennzeichen 9")]
	[StringLength(3)]
	string Kennzeichen9 { get; set; }
}
