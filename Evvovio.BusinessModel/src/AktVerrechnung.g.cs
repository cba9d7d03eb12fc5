using Evvovio.BusinessModel;
using Evvovio.License;
using Evvovio.Metadata.Attributes;
using Evvovio.Validation;

namespace Evvovio.BusinessModel;

[ComplexType]
[TypeMetadata("Verrechnungseigenschaften eines Aktes")]
public interface IAktVerrechnung
{
	[MemberMetadata("Abrechnungsart")]
	[StringLength(3)]
	string Abrechnungsart { get; set; }

	[MemberMetadata("Abrechnungsperiode")]
	[Kürzel("PERIO", "Kurz")]
	[StringLength(3)]
	string Abrechnungsperiode { get; set; }

	[MemberMetadata("Ustfrei")]
	bool? IstUstFrei { get; set; }

	[MemberMetadata("UstSatz")]
	decimal? UstSatz { get; set; }

	[MemberMetadata("Pauschale Verdienst")]
	decimal? PauschaleVerdienst { get; set; }

	[MemberMetadata("Pauschale Verdienst + Barauslagen")]
	decimal? PauschaleVerdienstInklBarauslagen { get; set; }

	[MemberMetadata("PauVerBarUst")]
	decimal? PauschaleVerdienstInklBarauslagenUst { get; set; }

	[MemberMetadata("Nachlass")]
	decimal? Nachlass { get; set; }

	[MemberMetadata("Sprache")]
	Sprache? Sprache { get; set; }
}
