/*
 * Registers the feature service and the server-side IFeatureCheck as singletons. Because TryAdd is
 * used, an earlier registration of either interface is kept, and calling this twice adds nothing.
 */
using Evvovio.Common.Features;
using Evvovio.Core;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace SeldaRen.Data.Extensions
{
    public static class FeatureExtensions
    {
        public static void AddFeatureService(this IServiceCollection serviceCollection)
        {
            ArgumentGuard.ThrowIfNull(serviceCollection, nameof(serviceCollection));

            serviceCollection.TryAddSingleton<IFeatureService, FeatureService>();
            serviceCollection.TryAddSingleton<IFeatureCheck, ServerFeatureCheck>();
        }
    }
}
