/*
 * Registers LocalizationService as the singleton ILocalizationServiceFactory. TryAdd leaves any
 * factory that is already registered in place, so repeated calls change nothing.
 */
using Evvovio.Core.Localization;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Evvovio.Core.Extensions;

public static class DependencyInjectionExtensionMethods
{
    public static void AddLocalizationFactory(this IServiceCollection serviceCollection)
    {
        serviceCollection.TryAddSingleton<ILocalizationServiceFactory, LocalizationService>();
    }
}
