using System.Globalization;
using Evvovio.Core;

namespace Evvovio.BusinessModel.Extensions
{
	/// <summary>
	/// Erweiterungsmethoden für Sachbearbeiter-Gruppen
	/// </summary>
	public static class SachbearbeiterGruppeExtensions
	{
		/// <summary>
		/// Liefert den Namen der Gruppe abhängig vom Namen des '<see cref="CultureInfo.CurrentUICulture"/>' und verwendet ansonsten '<see cref="ISachbearbeiterGruppe.Name"/>'.
		/// </summary>
		/// <param name="sachbearbeiterGruppe">Eine Sachbearbeitergruppe.</param>
		/// <returns>Gibt einen Ausdruck in der Entwicklersprache zurück.</returns>
		public static string GetNameForCurrentUiCulture(
				this ISachbearbeiterGruppe sachbearbeiterGruppe)
		{
			ArgumentGuard.ThrowIfNull(
					sachbearbeiterGruppe,
					nameof(sachbearbeiterGruppe));

			// Non-German UI cultures prefer Name1 and fall back to Name when Name1 is null; German
			// always uses Name.
			return (CultureInfo.CurrentUICulture.TwoLetterISOLanguageName != "de"
					? sachbearbeiterGruppe.Name1 : sachbearbeiterGruppe.Name) ?? sachbearbeiterGruppe.Name;
		}
	}
}
