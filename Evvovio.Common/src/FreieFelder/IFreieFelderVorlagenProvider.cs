namespace Evvovio.Common.FreieFelder;

using System.Collections.Generic;

/// <summary>
/// Provides the templates of the custom fields ("Freie Felder").
/// </summary>
public interface IFreieFelderVorlagenProvider
{
	IEnumerable<FreieFelderVorlage> GetVorlagenFor<T>();

	IEnumerable<FreieFelderVorlage> GetVorlagenFor(string rootName);
}
