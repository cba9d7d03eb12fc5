/*
 * Registers LocaleProvider as the singleton ILocaleProvider only when no ILocaleProvider
 * registration of any kind exists yet, so any earlier registration is kept.
 */
namespace Evvovio.Common.Services;

using System.Linq;
using Evvovio.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

public static class DependencyInjectionExtensions
{
	public static void AddLocaleProvider(this IServiceCollection serviceCollection)
	{
		ArgumentGuard.ThrowIfNull(serviceCollection, nameof(serviceCollection));

		if (serviceCollection.Any(x => x.ServiceType == typeof(ILocaleProvider)))
		{
			return;
		}

		serviceCollection.TryAddSingleton<ILocaleProvider, LocaleProvider>();
	}
}
