/*
 * Determines the locale once, at construction, from the single IVersionTabellen row and the single
 * IVersionDaten row. It disposes the passed context afterwards, so that context cannot be reused.
 */
namespace Evvovio.Common.Services;

using System.Linq;
using Evvovio.BusinessModel;
using Evvovio.BusinessModel.Extensions;
using Evvovio.Core;
using Evvovio.Data;

internal class LocaleProvider : ILocaleProvider
{
	public LocaleProvider(IEvvovioContext evvovioContext)
	{
		ArgumentGuard.ThrowIfNull(evvovioContext, nameof(evvovioContext));

		try
		{
			BusinessModel.Locale localeVersionTabelle = evvovioContext.Query<IVersionTabellen>().SingleOrDefault()?.Locale ?? default;
			BusinessModel.Locale localeVersionDaten = evvovioContext.Query<IVersionDaten>().SingleOrDefault()?.Locale ?? default;

			// Unterschiedliche Standorte, die z.B. in verschiedenen Ländern sind
			if (localeVersionTabelle != localeVersionDaten
				// Fall DE-AT ist nicht problematisch und auch deaktivert
				&& (localeVersionTabelle != BusinessModel.Locale.DE || localeVersionDaten != BusinessModel.Locale.AT))
			{
				// Differing locales give Undefined, except Tabelle DE with Daten AT, which keeps
				// DE; Tabelle AT with Daten DE gives Undefined.
				Locale = BusinessModel.Locale.Undefined;
				return;
			}

			Locale = localeVersionTabelle;
		}
		finally
		{
			evvovioContext.Dispose();
		}
	}

	public BusinessModel.Locale Locale { get; }
}
