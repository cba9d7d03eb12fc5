using System.Collections;
using Evvovio.Core.Localization;

namespace Evvovio.BusinessModel.Comparer
{
	/// <summary>
	/// Implementiert eine Basisklasse für Vergleichs-Klassen der Aktbeteiligten.
	/// </summary>
	/// <seealso cref="System.Collections.Generic.IComparer{IAktBeteiligter}" />
	/// <seealso cref="System.Collections.IComparer" />
	public abstract class AktBeteiligterComparerBase
			: IComparer<IAktBeteiligter>,
				IComparer
	{
		/// <summary>
		/// Shared by all comparers; only used to localize the argument error message.
		/// </summary>
		private static readonly ILocalizationService Localizer = Evvovio.BusinessModel.Localization.Localizer.Instance;

		/// <summary>
		/// Vergleicht zwei Objekte und gibt eine Zahl zurück, die anzeigt, ob das erste Objekt kleiner als, gleich oder größer als das zweite Objekt ist.
		/// </summary>
		/// <param name="x">Das erste zu vergleichende Objekt.</param>
		/// <param name="y">Das zweite zu vergleichende Objekt.</param>
		/// <returns>
		/// Ein Wert, der angibt, ob die <paramref name="x" />-Parameter kleiner sind <paramref name="y" />gleich, oder größer.
		/// </returns>
		/// <exception cref="System.ArgumentException"></exception>
		public int Compare(
				object? x,
				object? y)
		{
			// Nulls pass through to the typed overload; only a non-null value of another type is
			// rejected.
			if ((x is not IAktBeteiligter && x != null) || (y is not IAktBeteiligter && y != null))
			{
				throw new ArgumentException(
						Localizer.Localize("Argument must be type of {0}", nameof(IAktBeteiligter)));
			}
			return Compare(
					(IAktBeteiligter?)x,
					(IAktBeteiligter?)y);
		}

		/// <summary>
		/// Vergleicht zwei Objekte und gibt eine Zahl zurück, die anzeigt, ob das erste Objekt kleiner als, gleich oder größer als das zweite Objekt ist.
		/// </summary>
		/// <param name="x">Das erste zu vergleichende Objekt.</param>
		/// <param name="y">Das zweite zu vergleichende Objekt.</param>
		/// <returns>
		/// Ein Wert, der angibt, ob die <paramref name="x" />-Parameter kleiner sind <paramref name="y" />gleich, oder größer.
		/// </returns>
		public abstract int Compare(
				IAktBeteiligter? x,
				IAktBeteiligter? y);

		/// <summary>
		/// Vergleicht die Reihung zweier Aktbeteiligten.
		/// </summary>
		/// <param name="x">Das erste zu vergleichende Objekt.</param>
		/// <param name="y">Das zweite zu vergleichende Objekt.</param>
		/// <returns>
		/// Ein Wert, der angibt, ob die <paramref name="x" />-Parameter kleiner sind <paramref name="y" />gleich, oder größer.
		/// </returns>
		protected static int CompareReihung(
				IAktBeteiligter? x,
				IAktBeteiligter? y)
		{
			// Lifted comparisons are false when either Reihung is null, so a missing Reihung ranks
			// equal to any other.
			if (x?.Reihung > y?.Reihung)
			{
				return 1;
			}
			if (x?.Reihung < y?.Reihung)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Vergleicht die Funktion zweier Aktbeteiligten.
		/// </summary>
		/// <param name="x">Das erste zu vergleichende Objekt.</param>
		/// <param name="y">Das zweite zu vergleichende Objekt.</param>
		/// <returns>
		/// Ein Wert, der angibt, ob die <paramref name="x" />-Parameter kleiner sind <paramref name="y" />gleich, oder größer.
		/// </returns>
		protected static int CompareFunktion(
				IAktBeteiligter? x,
				IAktBeteiligter? y)
		{
			// Order is KLIENT (1), GEGNER (2), AUFTRAGGEBER (3), then every other function (4); a
			// null participant gets -1 and ranks first.
			var xPi = GetPriorityIndex(x);
			var yPi = GetPriorityIndex(y);
			if (xPi > yPi)
			{
				return 1;
			}
			if (xPi < yPi)
			{
				return -1;
			}
			// Only the catch-all group is ordered by text, case-insensitively and ignoring
			// surrounding spaces; e.g. " zeuge" and "Zeuge" compare equal.
			if (xPi == 4)
			{
				var result = string.Compare(
						x?.Funktion?.Trim(),
						y?.Funktion?.Trim(),
						StringComparison.InvariantCultureIgnoreCase);
				if (result != 0)
				{
					return result;
				}
			}
			return 0;
		}

		/// <summary>
		/// Vergleicht zwei Aktbeteiligte anhand des Primary key (Zähler).
		/// </summary>
		/// <param name="x">Das erste zu vergleichende Objekt.</param>
		/// <param name="y">Das zweite zu vergleichende Objekt.</param>
		/// <returns>
		/// Ein Wert, der angibt, ob die <paramref name="x" />-Parameter kleiner sind <paramref name="y" />gleich, oder größer.
		/// </returns>
		protected static int CompareZähler(
				IAktBeteiligter? x,
				IAktBeteiligter? y)
		{
			// Lifted comparison: if either side is null, the result is 0.
			if (x?.Id > y?.Id)
			{
				return 1;
			}
			if (x?.Id < y?.Id)
			{
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// Matching trims and upper-cases Funktion, so " klient " counts as KLIENT; a null or
		/// unlisted Funktion maps to 4.
		/// </summary>
		private static int GetPriorityIndex(
				IAktBeteiligter? aktBeteiligter)
		{
			if (aktBeteiligter == null)
			{
				return -1;
			}
			return aktBeteiligter.Funktion?.Trim().ToUpperInvariant()
			switch
			{
					"KLIENT" => 1,
					"GEGNER" => 2,
					"AUFTRAGGEBER" => 3,
					_ => 4
			};
		}
	}
}
