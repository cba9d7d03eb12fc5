/*
 * Top-level template tree; the provider selects trees by comparing RootName with AktFelder or
 * NamFelder.
 */
namespace Evvovio.Common.FreieFelder;

public class FreieFelderVorlage : FreieFelderGruppeVorlage
{
	public int Locale { get; set; }

	public string RootName { get; set; }

	public string? Causen { get; set; }

	public string? Bereich { get; set; }

	public bool IsVisible { get; set; }
}
