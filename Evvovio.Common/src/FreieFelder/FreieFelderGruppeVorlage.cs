/*
 * One node of a template tree: its own field templates plus nested subgroups, which Flatten walks
 * recursively.
 */
namespace Evvovio.Common.FreieFelder;

using System.Collections.Generic;

public class FreieFelderGruppeVorlage : FreieFelderVorlagenBase
{
	public IList<FreiesFeldVorlage> FreieFelder { get; } = new List<FreiesFeldVorlage>();

	public IList<FreieFelderGruppeVorlage> Gruppen { get; } = new List<FreieFelderGruppeVorlage>();
}
