/*
 * Entity for a Betreibung that implements IAktInhalt and reaches its IAkt, marked [Parent],
 * through a nullable hidden AktId.
 */
using Evvovio.Metadata.Attributes;
using Evvovio.Security;

namespace Evvovio.BusinessModel;

[Entity]
[TypeMetadata("Betreibung", PluralLabel = "Betreibungen")]
public interface IBetreibung : IAktInhalt
{
	[Required]
	int Id { get; }

	[MemberMetadata("ANr", IsVisible = false)]
	int? AktId { get; set; }

    [MemberMetadata("Akt")]
	[Parent]
	IAkt Akt { get; set; }
}
