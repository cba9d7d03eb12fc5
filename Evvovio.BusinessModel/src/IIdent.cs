/*
 * Hidden entity pairing a settable Id with an optional RefId, a Kurz text of up to 100 characters
 * and a one-character Bereich.
 */
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

[TypeMetadata("Ident", IsVisible = false)]
[Entity]
public interface IIdent
{
	[MemberMetadata("Id")]
	int Id { get; set; }

	[MemberMetadata("Id2")]
	int? RefId { get; set; }

	[MemberMetadata("Kurz2")]
	[StringLength(100)]
	string Kurz { get; set; }

	[MemberMetadata("Bereich")]
	[StringLength(1)]
	string Bereich { get; set; }
}
