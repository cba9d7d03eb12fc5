using System;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Evvovio.Core;
using Evvovio.Core.Localization;

namespace Evvovio.Data.Extensions
{
    /// <summary>
    /// Provides IDataContext extension methods to manipulate classes implementing IDataContext.
    /// </summary>
    public static class DataContextExtensions
    {
        private static readonly ILocalizationService Localizer = Data.Localizer.Instance;

        /// <summary>
        /// These lookups pick the generic overloads by name, so the non-generic Type-based
        /// overloads below can call them through reflection. Renaming or removing a generic
        /// overload makes type initialization fail.
        /// </summary>
        private static readonly MethodInfo LoadWithOwnedObjectsMethod = typeof(DataContextExtensions).GetMethods(BindingFlags.Static | BindingFlags.Public).First(x => x.Name == "LoadWithOwnedObjects" && x.IsGenericMethod);
        private static readonly MethodInfo LoadWithMethod = typeof(DataContextExtensions).GetMethods(BindingFlags.Static | BindingFlags.Public).First(x => x.Name == "LoadWith" && x.IsGenericMethod);
        private static readonly MethodInfo QueryWithOwnedObjectsMethod = typeof(DataContextExtensions).GetMethods(BindingFlags.Static | BindingFlags.Public).First(x => x.Name == "QueryWithOwnedObjects" && x.IsGenericMethod);

        /// <summary>
        /// Throws InvalidOperationException if the specified entity is not tracked by the specified dataContext.
        /// </summary>
        /// <param name="dataContext">The dataContext.</param>
        /// <param name="entity">The entity.</param>
        public static void ThrowIfDetached<T>(this IDataContext dataContext, T entity)
        {
            ArgumentGuard.ThrowIfNull(dataContext, nameof(dataContext));
            ArgumentGuard.ThrowIfNull(entity, nameof(entity));

            // Only the Detached state counts as untracked; New, Modified, Deleted and Unmodified
            // entities all pass.
            if (dataContext.ChangeTracker.Entity(entity).State == EntityState.Detached)
                throw new InvalidOperationException(
                    Localizer.Localize(
                        "{0} is not tracked by the {1}; Solution: {2} should be fetched by {3}", nameof(entity),
                        nameof(dataContext), nameof(entity), nameof(dataContext)));
        }

        /// <summary>
        /// Disables the lazy loading temporary.
        /// Can be used with the using statement.
        /// </summary>
        /// <param name="dataContext">The dataContext.</param>
        /// <returns></returns>
        public static IDisposable DisableLazyLoadingTemporary(this IDataContext dataContext)
        {
            ArgumentGuard.ThrowIfNull(dataContext, nameof(dataContext));
            // The current flag is captured when this method runs, not when the returned object is
            // created or disposed, so disposing restores exactly this value. Nested uses must be
            // disposed in reverse order, or an outer scope restores a stale value.
            var oldState = dataContext.ChangeTracker.IsLazyLoadingEnabled;

            return new TemporaryValueChange(() => dataContext.ChangeTracker.IsLazyLoadingEnabled = false,
                () => dataContext.ChangeTracker.IsLazyLoadingEnabled = oldState);
        }

        /// <summary>
        /// Resets the context and all (tracked) entities to unmodified state by
        /// reloading all modified and deleted entities from the database and removes all added entities.
        /// </summary>
        /// <param name="dataContext">The data context.</param>
        public static async Task RollBackAsync(this IDataContext dataContext, CancellationToken cancellationToken = default)
        {
            ArgumentGuard.ThrowIfNull(dataContext, nameof(dataContext));
            // The list is materialized first because the loop changes entity states, which would
            // otherwise alter the collection while it is being enumerated.
            var entities = dataContext.ChangeTracker.Entities.Where(x => x.State != EntityState.Unmodified).ToList();
            foreach (var entity in entities)
                switch (entity.State)
                {
                    case EntityState.Modified:
                        await entity.ReloadAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                        // The state is set to Unmodified explicitly after the reload. A cancelled
                        // or failed reload throws and leaves the remaining entities untouched, so
                        // a rollback can be partial.
                        entity.State = EntityState.Unmodified;
                        break;
                    case EntityState.New:
                        // Added entities are never saved, so they are only detached, with no
                        // database round trip.
                        entity.State = EntityState.Detached;
                        break;
                    case EntityState.Deleted:
                        await entity.ReloadAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                        entity.State = EntityState.Unmodified;
                        break;
                }
        }

        /// <summary>
        /// Disables the tracking and lazy loading.
        /// </summary>
        /// <param name="dataContext">The datacontext.</param>
        /// <returns>The same datacontext, so the call can be chained.</returns>
        public static T DisableTrackingAndLazyLoading<T>(this T dataContext) where T : IDataContext
        {
            ArgumentGuard.ThrowIfNull(dataContext, nameof(dataContext));
            dataContext.ChangeTracker.TrackEntities = false;
            dataContext.ChangeTracker.IsLazyLoadingEnabled = false;
            return dataContext;
        }
        /// <summary>
        /// Loads an entity with the given type and id.
        /// Also Loads the owned objects of the enity.
        /// </summary>
        /// <param name="dataContext">The dataContext.</param>
        /// <param name="id">The id.</param>
        /// <returns></returns>
        public static T LoadWithOwnedObjects<T>(this IDataContext dataContext, object id) where T : class
        {
            ArgumentGuard.ThrowIfNull(dataContext, nameof(dataContext));

            // The filter compares against a property literally named "Id"; types keyed differently
            // are not matched by this lookup. When no row matches, null is returned.
            Expression<Func<T, bool>> expression = ExpressionBuilder.BuildCompareLamdba<T>(id, "Id");
            return dataContext.Query<T>().IncludeOwnedObjects().FirstOrDefault(expression);
        }

        /// <summary>
        /// Loads an entity with the given type and id.
        /// Also eagerly Loads the given property names.
        /// </summary>
        /// <param name="dataContext">The DataContext.</param>
        /// <param name="id">The id.</param>
        /// <param name="propertyNames">Name of the property.</param>
        /// <returns></returns>
        public static T LoadWith<T>(this IDataContext dataContext, object id, params string[] propertyNames) where T : class
        {
            ArgumentGuard.ThrowIfNull(dataContext, nameof(dataContext));
            ArgumentGuard.ThrowIfNull(propertyNames, nameof(propertyNames));

            Expression<Func<T, bool>> expression = ExpressionBuilder.BuildCompareLamdba<T>(id, "Id");
            var query = dataContext.Query<T>();
            // Every include is applied before the filter, and an empty array simply loads the
            // entity without related data.
            foreach (var item in propertyNames)
            {
                query = query.Include(item);
            }
            return query.FirstOrDefault(expression);
        }

        /// <summary>
        /// Loads an entity with the Type and id.
        /// Also Loads the owned objects of the enity.
        /// </summary>
        /// <param name="dataContext">The Datacontext.</param>
        /// <param name="id">The id.</param>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public static object LoadWithOwnedObjects(this IDataContext dataContext, object id, Type type)
        {
            // Invoke wraps any exception thrown by the generic method in a
            // TargetInvocationException. The type must be a reference type, or MakeGenericMethod
            // throws because of the class constraint.
            return LoadWithOwnedObjectsMethod.MakeGenericMethod(type).Invoke(null, new object[] { dataContext, id });
        }

        /// <summary>
        /// Loads an entity with the Type and id.
        /// Also eagerly Loads the given property names.
        /// </summary>
        /// <param name="dataContext">The dataContext.</param>
        /// <param name="id">The id.</param>
        /// <param name="type">The type.</param>
        /// <param name="propertyNames">Name of the property.</param>
        /// <returns></returns>
        public static object LoadWith(this IDataContext dataContext, object id, Type type, params string[] propertyNames)
        {
            // propertyNames is passed as a single array argument so it binds to the params
            // parameter of the generic overload.
            return LoadWithMethod.MakeGenericMethod(type).Invoke(null, new object[] { dataContext, id, propertyNames });
        }

        /// <summary>
        /// Gets the IQueryable&lt;T&gt; for this context that will inlude owned objects.
        /// </summary>
        /// <returns></returns>
        /// <exception cref="System.ArgumentNullException">dataContext</exception>
        public static IQueryable QueryWithOwnedObjects<T>(this IDataContext dataContext) where T : class
        {
            ArgumentGuard.ThrowIfNull(dataContext, nameof(dataContext));

            return dataContext.Query<T>().IncludeOwnedObjects();
        }

        /// <summary>
        /// Gets the IQueryable&lt;T&gt; for this context that will inlude owned objects.
        /// </summary>
        /// <returns></returns>
        public static IQueryable QueryWithOwnedObjects(this IDataContext dataContext, Type type)
        {
            return (IQueryable)QueryWithOwnedObjectsMethod.MakeGenericMethod(type).Invoke(null, new object[] { dataContext });
        }
    }
}
