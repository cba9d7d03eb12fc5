using System;
using System.Collections.Concurrent;
using Evvovio.Core;

namespace Evvovio.Data
{
    /// <summary>
    /// Provides extension methods for the <see cref="IDataDispatcher"/> contract.
    /// </summary>
    public static class DataDispatcherExtensions
    {
        #region Methods

        /// <summary>
        /// Filters the specified data dispatcher for a type.
        /// </summary>
        /// <typeparam name="T">The type to filter for.</typeparam>
        /// <param name="dataDispatcher">The data dispatcher to filter.</param>
        public static IDataDispatcher ForType<T>(this IDataDispatcher dataDispatcher)
        {
            return dataDispatcher.ForType(typeof(T));
        }

        /// <summary>
        /// Filters the specified data dispatcher for a type.
        /// </summary>
        /// <param name="dataDispatcher">The data dispatcher to filter.</param>
        /// <param name="type">The type to filter for.</param>
        public static IDataDispatcher ForType(this IDataDispatcher dataDispatcher, Type type)
        {
            ArgumentGuard.ThrowIfNull(dataDispatcher, nameof(dataDispatcher));
            ArgumentGuard.ThrowIfNull(type, nameof(type));

            // The same filter is returned for the same dispatcher and type pair, so repeated calls
            // share one set of subscribers.
            return DataDispatcherFilter.GetFilter(dataDispatcher, type);
        }

        #endregion

        /// <summary>
        /// A dispatcher that republishes only the events whose ItemType can be assigned to the
        /// filter type, including derived types and implementations of an interface.
        /// </summary>
        private class DataDispatcherFilter : DataDispatcherBase
        {
            private readonly Type type;

            private DataDispatcherFilter(Type type)
            {
                this.type = type;
            }

            public static IDataDispatcher GetFilter(IDataDispatcher dataDispatcher, Type type)
            {
                var item = new DataDispatcherFilter(type);
                // Under concurrent calls only one candidate wins the GetOrAdd. Only the winner
                // subscribes to the source, so the source never gets duplicate handlers.
                var result = Dispatchers.GetOrAdd((dataDispatcher, type), item);

                if (result == item)
                {
                    dataDispatcher.DataChanged += item.CommonDataDispatcher_DataChanged;
                }

                return result;
            }

            /// <summary>
            /// Entries are never removed, so every filter, and the source dispatcher it holds as a
            /// key, stays alive for the life of the process.
            /// </summary>
            private static readonly ConcurrentDictionary<(IDataDispatcher, Type), DataDispatcherFilter> Dispatchers = new();

            private void CommonDataDispatcher_DataChanged(object? sender, DataDispatcherEventArgs e)
            {
                if (this.type.IsAssignableFrom(e.ItemType))
                {
                    // The event is passed on through OnDataChanged, so the filter also raises
                    // ItemCreated, ItemModified or ItemDeleted to match.
                    this.OnDataChanged(e);
                }
            }
        }
    }
}
