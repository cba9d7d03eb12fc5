/*
 * Base class for template tree nodes, plus a Flatten extension that lazily yields every field
 * template of a set of trees in depth-first order.
 */
namespace Evvovio.Common.FreieFelder;

using System.Collections.Generic;
using Evvovio.Core;

// Diese Hilfsklasse erlätert im Prinzip die Namen der Vorlagen aus Freie Felder 2005.
// Genaueres steht in der Datei.
// "C:\EVVOVIO_NG\Code\Evvovio\FreieFelder_Common\FreieFelderDefOnlyDlg.cpp" - in Klasse CMyTreeItem

public abstract class FreieFelderVorlagenBase
{
	public string Name { get; set; }

	public string? RelPfad { get; set; }

	public int? Reihung { get; set; }

	public string? Beschreibung { get; set; }
}

public static class FreieFelderVorlagenBaseExtensions
{
	public static IEnumerable<FreiesFeldVorlage> Flatten(this IEnumerable<FreieFelderVorlage> vorlagen)
	{
		ArgumentGuard.ThrowIfNull(vorlagen, nameof(vorlagen));

		foreach (var vorlage in vorlagen)
		{
			foreach (var flatten in FlattenHelper(vorlage))
			{
				yield return flatten;
			}
		}
	}

	/// <summary>
	/// Own fields come before subgroups: a group with fields A and B and a subgroup G holding C
	/// yields A, B, C.
	/// </summary>
	private static IEnumerable<FreiesFeldVorlage> FlattenHelper(FreieFelderVorlagenBase vorlage)
	{
		if (vorlage is FreiesFeldVorlage ff)
		{
			yield return ff;
			yield break;
		}

		// A node that is neither a field nor a group yields nothing.
		var gruppe = vorlage as FreieFelderGruppeVorlage;
		if (gruppe is null)
		{
			yield break;
		}

		foreach (var feld in gruppe.FreieFelder)
		{
			yield return feld;
		}

		foreach (var untergruppe in gruppe.Gruppen)
		{
			foreach (var flatten in FlattenHelper(untergruppe))
			{
				yield return flatten;
			}
		}
	}
}
