/*
 * Describes a free field: a hidden required Id, a RelName of up to 255 characters, and a Wert with
 * no length limit.
 */
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

[TypeMetadata("FreiesFeld")]
public interface IFreiesFeld
{
	[MemberMetadata("Zähler", IsVisible = false)]
	[Required]
	int Id { get; }

	[MemberMetadata("RelName")]
	[StringLength(255)]
	string RelName { get; set; }

	[MemberMetadata("Wert")]
	string Wert { get; set; }
}
