namespace Evvovio.BusinessModel.Comparer
{
	/// <summary>
	/// Vergleicht Aktbeteiligte anhand der Funktion, der Reihung und des Zählers.
	/// </summary>
	/// <seealso cref="Evvovio.BusinessModel.Comparer.AktBeteiligterComparerBase" />
	public class AktBeteiligterFunktionComparer
			: AktBeteiligterComparerBase
	{
		/// <summary>
		/// Eine Instanz dieser Klasse.
		/// </summary>
		public static readonly AktBeteiligterFunktionComparer Instance = new();

		/// <summary>
		/// Vergleicht zwei Objekte von diesem Typ.
		/// </summary>
		/// <param name="x">Das erste zu vergleichende Objekt.</param>
		/// <param name="y">Das zweite zu vergleichende Objekt.</param>
		/// <returns>
		/// Ein Wert, der angibt, ob die <paramref name="x" />-Parameter kleiner sind <paramref name="y" />gleich, oder größer.
		/// </returns>
		public override int Compare(
				IAktBeteiligter? x,
				IAktBeteiligter? y)
		{
			// Any null operand returns -1 in either argument order, so a null never compares equal
			// to anything, not even to another null.
			if (x == null || y == null)
			{
				return -1;
			}
			// Keys in order: function priority, then Reihung, then Id as the final tie-break.
			var result = CompareFunktion(x, y);
			if (result != 0)
			{
				return result;
			}
			result = CompareReihung(x, y);
			if (result != 0)
			{
				return result;
			}
			result = CompareZähler(x, y);
			if (result != 0)
			{
				return result;
			}
			return 0;
		}
	}
}
