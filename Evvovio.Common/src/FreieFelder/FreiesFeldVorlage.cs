namespace Evvovio.Common.FreieFelder;

/// <summary>
/// Template of a single field; Format names its kind, for example "LON..." for a link to a person.
/// </summary>
public class FreiesFeldVorlage : FreieFelderVorlagenBase
{
	public string? Format { get; set; }
}
