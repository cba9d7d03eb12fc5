/*
 * Declares a complex type of five free-text fields labelled "Feld 1" to "Feld 5". The first three
 * allow at most 50 characters and the last two allow 250.
 */
using Evvovio.Metadata.Attributes;

namespace Evvovio.BusinessModel;

[ComplexType]
[TypeMetadata("Akt-Felder")]
public interface IAktFelder
{
	[MemberMetadata("Feld 1")]
	[StringLength(50)]
	string FreiesFeld1 { get; set; }

	[MemberMetadata("Feld 2")]
	[StringLength(50)]
	string FreiesFeld2 { get; set; }

	[MemberMetadata("Feld 3")]
	[StringLength(50)]
	string FreiesFeld3 { get; set; }

	[MemberMetadata("Feld 4")]
	[StringLength(250)]
	string FreiesFeld4 { get; set; }

	[MemberMetadata("Feld 5")]
	[StringLength(250)]
	string FreiesFeld5 { get; set; }
}
