/*
 * Ties a free field, inherited from IFreiesFeld, to its owning IAkt through Akt.
 */
using Evvovio.BusinessModel;
using Evvovio.Metadata.Attributes;
using Evvovio.Security;

namespace Evvovio.BusinessModel;

[Entity]
[TypeMetadata("Aktfeld", PluralLabel = "Aktfelder")]
public interface IAktFreiesFeld : IFreiesFeld
{
	[MemberMetadata("Akt")]
	[Owner]
	IAkt Akt	{ get; set; }
}
