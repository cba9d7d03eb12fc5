using System.Collections;
using Evvovio.Core.Extensions;

namespace Evvovio.Data.EntityFrameworkCore
{
    public static class LazyLoaderEntityExtensions
    {
        /// <summary>
        /// Removes a lazy loader from an object or a collection.
        /// </summary>
        /// <typeparam name="T">The type of object.</typeparam>
        /// <param name="entityOrCollection">The entity or a collection of entities to remove the lazy loader from.</param>
        /// <returns>The object.</returns>
        /// <seealso cref="ILazyLoaderEntity"/>
        public static T RemoveLazyLoader<T>(this T entityOrCollection)
            where T : class
        {
            // A single entity is handled first; collections only affect their elements that
            // implement the interface.
            switch (entityOrCollection)
            {
                case ILazyLoaderEntity lazyLoaderEntity:
                    lazyLoaderEntity.RemoveLazyLoader();
                    break;
                case IEnumerable enumerable:
                    enumerable.OfType<ILazyLoaderEntity>().ForEach(x => x.RemoveLazyLoader());
                    break;
            }

            // Returning the argument allows calls to be chained; other objects pass through
            // unchanged.
            return entityOrCollection;
        }
    }
}
