/*
 * Entity for a Forderung that implements IAktInhalt and reaches its IAkt, marked [Parent], through
 * a nullable hidden AktId.
 */
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

[Entity]
[TypeMetadata("Forderung", PluralLabel = "Forderungen")]
public interface IForderung : IAktInhalt
{
	[MemberMetadata("Zähler", IsVisible = false)]
	[Required]
	int Id { get; }

	[MemberMetadata("ANr", IsVisible = false)]
	int? AktId { get; set; }

    [MemberMetadata("Akt")]
	[Parent]
	IAkt Akt { get; set; }
}
