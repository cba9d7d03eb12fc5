using Evvovio.Metadata.Cloning;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Evvovio.Metadata.Extensions
{
    /// <summary>
    /// Container class for extensions methods to add all services in this project.
    /// </summary>
    public static class DependencyInjectionExtensionMethods
    {
        /// <summary>
        /// Adds all services of this project to the <see cref="IServiceCollection"/>.
        /// </summary>
        /// <param name="serviceCollection">The <see cref="IServiceCollection"/> to add the services to.</param>
        public static void AddMetadataServices(this IServiceCollection serviceCollection)
        {
            // TryAdd keeps any earlier registration, so a host can replace either service by
            // registering it first.
            serviceCollection.TryAddSingleton<IMetadataService, MetadataService>();
            // As a singleton the clone service holds one metadata service for the container's
            // whole lifetime.
            serviceCollection.TryAddSingleton<ICloneService, CloneService>();
        }
    }
}
