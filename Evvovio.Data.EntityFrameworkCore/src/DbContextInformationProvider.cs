using System.Collections.Concurrent;
using Evvovio.Core;
using Evvovio.Data.TypeMapping;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.DependencyInjection;

namespace Evvovio.Data.EntityFrameworkCore
{
    /// <summary>
    /// Resolves table names from the models of the given contexts and caches the results per type,
    /// including misses.
    /// </summary>
    public class DbContextInformationProvider : IDatabaseInformationProvider
    {
        private readonly ITypeMapping typeMapping;
        private readonly ConcurrentDictionary<Type, IEntityType?> typeCache = new();
        private readonly List<IModel> models = new();

        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="serviceProvider">The services.</param>
        /// <param name="dataContextTypes">The needed contexts.</param>
        public DbContextInformationProvider(IServiceProvider serviceProvider, params Type[] dataContextTypes)
        {
            ArgumentGuard.ThrowIfNull(dataContextTypes, nameof(dataContextTypes));

            typeMapping = serviceProvider.GetRequiredService<ITypeMapping>();

            foreach (var dataContextType in dataContextTypes)
            {
                // The context is created only to read its model and is disposed at once; the model
                // stays usable afterwards.
                using var context = (DbContext)serviceProvider.GetRequiredService(dataContextType);
                models.Add(context.Model);
            }
        }

        /// <summary>
        ///     Gets the name of the table.
        /// </summary>
        /// <param name="type">The type or interface to get table name for.</param>
        /// <returns>If type is found it will return its name, otherwise null.</returns>
        public string? GetTableName(Type type)
        {
            ArgumentGuard.ThrowIfNull(type, nameof(type));

            // A cached null counts as found, so unmapped types are looked up only once.
            if (!typeCache.TryGetValue(type, out var entityType))
            {
                entityType = AddToCache(type);
            }

            if (entityType is null)
            {
                return null;
            }

            return entityType.GetTableName();
        }

        /// <summary>
        ///     Adds a type to the cache.
        /// </summary>
        /// <param name="type">The requested type.</param>
        /// <returns>The data type or null if not found.</returns>
        private IEntityType? AddToCache(Type type)
        {
            Type? interfaceType = null;

            if (type.IsInterface)
            {
                // If the type is an interface then we check if it's an object we handle.
                interfaceType = type;
                // An interface is replaced by its mapped concrete type, and both keys are cached
                // with the same result.
                type = typeMapping.GetConcreteType(type)!;
            }

            // Find the type in the models.
            IEntityType? entityType = null;

            // The first model that knows the type wins when several contexts map it.
            foreach (var model in models)
            {
                entityType = model.FindEntityType(type)!;

                if (entityType is not null)
                {
                    break;
                }
            }

            // Concurrent callers may both compute and write the same entry; the result is the same
            // either way.
            typeCache[type] = entityType;

            if (interfaceType is not null)
            {
                typeCache[interfaceType] = entityType;
            }

            return entityType;
        }
    }
}
