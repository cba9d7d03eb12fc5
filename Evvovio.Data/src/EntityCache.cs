/*
 * Keeps in-memory dictionaries of entities keyed by id, one per registered type, loaded without
 * change tracking from contexts the factory creates. A type is registered through CacheType, or on
 * first use when its EntityAttribute has IsCached set. Registration subscribes to the dispatcher
 * filtered for that type. With LoadImmediately every entity is loaded at registration, with
 * LazyLoadAll on the first read, and GetEntity loads any missing id on its own. Change
 * notifications are queued by the event handler and applied by a background loop started in the
 * constructor; Dispose cancels that loop.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using Evvovio.Data.Extensions;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Metadata.Attributes;
using Evvovio.Data.TypeMapping;

namespace Evvovio.Data
{
    /// <summary>
    /// Provides a caching service for entities.
    /// </summary>
    public sealed class EntityCache : IEntityCache, IDisposable
    {
        #region Constants

        private static readonly ILocalizationService Localizer = Data.Localizer.Instance;

        #endregion

        #region Fields

        private readonly IDataContextFactory dataContextFactory;
        private readonly IDataDispatcher dataDispatcher;
        private readonly ITypeMapping? typeMapping;

        /// <summary>
        /// The event the consumer loop is currently applying. It is set by TryTake, cleared in the
        /// loop's finally block, and read by WaitForDispatcherQueueAsync to tell whether work is
        /// still in flight.
        /// </summary>
        DataDispatcherEventArgs? dispatcherEvent;
        /// <summary>
        /// True while the consumer is inside TryTake, so the moment an item moves out of the queue
        /// is not mistaken for an idle consumer.
        /// </summary>
        bool tryTakeInProgress;

        /// <summary>
        /// One TypeCache per registered type. An interface and its mapped concrete type share the
        /// same TypeCache instance.
        /// </summary>
        private readonly ConcurrentDictionary<Type, TypeCache> cachedEntities = new();
        /// <summary>
        /// Filled by the dispatcher event handler and drained by the background loop, so raising an
        /// event never waits on database work.
        /// </summary>
        private readonly BlockingCollection<DataDispatcherEventArgs> dispatcherQueue = new();
        private readonly CancellationTokenSource cancellationTokenSource = new();
        #endregion

        private bool isDisposed;

        #region Constructors

        /// <summary>
        /// Creates a new instance of the <see cref="EntityCache"/> class.
        /// </summary>
        /// <param name="dataContextFactory">The data context factory to use.</param>
        /// <param name="dataDispatcher">The data dispatcher.</param>
        /// <param name="typeMapping">The type mapping to use to map interfaces to concrete types.</param>
        /// <exception cref="ArgumentNullException"><paramref name="dataContextFactory"/> is <c>null</c>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="dataDispatcher"/> is <c>null</c>.</exception>
        public EntityCache(IDataContextFactory dataContextFactory, IDataDispatcher dataDispatcher, ITypeMapping? typeMapping = null)
        {
            ArgumentGuard.ThrowIfNull(dataContextFactory, nameof(dataContextFactory));
            ArgumentGuard.ThrowIfNull(dataDispatcher, nameof(dataDispatcher));

            this.dataContextFactory = dataContextFactory;
            this.dataDispatcher = dataDispatcher;
            this.typeMapping = typeMapping;

            // Starts the background consumer during construction; it keeps running until Dispose
            // sets the flag and cancels the token.
            ConsumeDispatcherQueue();
        }

        #endregion

        #region IEntityCache Implementation

        #region Methods

        /// <inheritdoc/>
        public void CacheType(Type type, LoadBehavior loadBehavior)
        {
            this.ThrowIfDisposed();
            this.CacheTypeInternal(type, loadBehavior);
        }

        /// <inheritdoc/>
        public bool IsCached(Type type)
        {
            this.ThrowIfDisposed();
            return this.cachedEntities.ContainsKey(type);
        }

        /// <inheritdoc/>
        public T? GetEntity<T>(object id)
            where T : class
        {
            this.ThrowIfDisposed();
            var cache = this.GetCache<T>();

            // For a LazyLoadAll type, the first read loads every entity. Later reads skip this
            // because AreAllEntitiesLoaded is then true.
            if (cache.ShouldLoadAllEntities)
            {
                this.LoadAllEntities(typeof(T), cache);
            }

            if (cache.EntitiesById.TryGetValue(id, out object? result))
            {
                return (T)result;
            }

            // On a miss, the entity is loaded in a fresh, untracked context and stored, so the
            // next call with that id is served from memory. An id with no entity is not remembered
            // and is queried again each time.
            using (var dataContext = this.dataContextFactory.CreateContext())
            {
                dataContext.ChangeTracker.TrackEntities = false;

                var entity = dataContext.LoadWithOwnedObjects<T>(id);

                if (entity != null)
                {
                    cache.EntitiesById[id] = entity;
                    return entity;
                }
            }

            return null;
        }

        /// <inheritdoc/>
        public IEnumerable<T> GetCachedEntities<T>()
        {
            this.ThrowIfDisposed();

            var cache = this.GetCache<T>();

            if (cache.ShouldLoadAllEntities)
            {
                this.LoadAllEntities(typeof(T), cache);
            }

            // Returns only what is cached at this moment; for a type that is not fully loaded,
            // this is just the entities fetched so far.
            return cache.EntitiesById.Values.Cast<T>();
        }

        /// <summary>
        /// Polls every 100 ms until the queue is empty, no event is being applied and no take is
        /// under way. Use it before reading the cache when a just-raised change must be visible.
        /// </summary>
        public async Task WaitForDispatcherQueueAsync()
        {
            while (this.dispatcherQueue.Count > 0 || this.dispatcherEvent != null || this.tryTakeInProgress)
            {
                await Task.Delay(100).ConfigureAwait(false);
            }
        }

        #endregion

        #endregion

        #region IDisposable Implementation

        public void Dispose()
        {
            // The flag is set first so the event handler stops enqueueing and the loop exits at
            // its next check.
            this.isDisposed = true;
            this.cancellationTokenSource.Cancel();
            
            this.dataDispatcher.DataChanged -= this.DataDispatcher_DataChanged;

            this.dispatcherQueue.Dispose();
            this.cancellationTokenSource.Dispose();
        }

        #endregion

        #region Methods

        private void ThrowIfDisposed()
        {
            if (this.isDisposed) throw new ObjectDisposedException(nameof(EntityCache));
        }

        /// <summary>
        /// An unregistered type is registered on the fly with LazyLoadAll only when its
        /// EntityAttribute has IsCached set; any other unregistered type throws ArgumentException.
        /// </summary>
        private TypeCache GetCache<T>()
        {
            if (!this.cachedEntities.TryGetValue(typeof(T), out TypeCache? cache))
            {
                if (typeof(T).GetCustomAttributes()
                    .OfType<EntityAttribute>()
                    .FirstOrDefault()?
                    .IsCached ?? false
                )
                {
                    return this.CacheTypeInternal(typeof(T), LoadBehavior.LazyLoadAll);
                }

                throw new ArgumentException($"Type {typeof(T).Name} is not cached.");
            }

            return cache!;
        }

        private TypeCache CacheTypeInternal(Type type, LoadBehavior loadBehavior)
        {
            this.ThrowIfDisposed();

            ArgumentGuard.ThrowIfNull(type, nameof(type));

            var result = new TypeCache(loadBehavior);

            // TryAdd makes registration idempotent. If the type is already present, even from a
            // concurrent call, the existing TypeCache is returned and the new load behavior is
            // discarded, so the first registration's behavior wins.
            if (!this.cachedEntities.TryAdd(type, result))
            {
                return this.cachedEntities[type];
            }

            // An interface is also keyed under its mapped concrete type, so lookups by either type
            // reach the same cache. Without a mapping, only the interface key exists.
            if (type.IsInterface && this.typeMapping != null)
            {
                this.cachedEntities.TryAdd(this.typeMapping.GetConcreteType(type), result);
            }

            // The per-type filter forwards only events whose item type is assignable to this type,
            // so other types' changes never reach the queue.
            this.dataDispatcher.ForType(type).DataChanged += this.DataDispatcher_DataChanged;

            if (loadBehavior == LoadBehavior.LoadImmediately)
            {
                this.LoadAllEntities(type, result);
            }

            return result;
        }

        /// <summary>
        /// Each entity is added under the id from GetId. TryAdd keeps any entry already present, so
        /// entities cached earlier by GetEntity or the consumer are not replaced. The flag is set
        /// only after every row is read, so a failing query leaves the type to be loaded again on
        /// the next read.
        /// </summary>
        private void LoadAllEntities(Type type, TypeCache typeCache)
        {
            using (var dataContext = this.dataContextFactory.CreateContext())
            {
                dataContext.ChangeTracker.TrackEntities = false;

                foreach (object o in dataContext.QueryWithOwnedObjects(type))
                {
                    typeCache.EntitiesById.TryAdd(o.GetId()!, o);
                }
            }

            typeCache.AreAllEntitiesLoaded = true;
        }

        private void DataDispatcher_DataChanged(object? sender, DataDispatcherEventArgs e)
        {
            if (this.isDisposed) return;

            this.dispatcherQueue.Add(e);
        }

        void ConsumeDispatcherQueue()
        {
            Task.Run(async () =>
            {
                while (!this.isDisposed)
                {
                    // Sleeps 2 s only when the queue is empty, so queued events are drained back
                    // to back and a new event waits at most about 2 s.
                    if (this.dispatcherQueue.Count == 0)
                    {
                        await Task.Delay(2000).ConfigureAwait(false);
                    }

                    if (this.isDisposed) return;

                    // The flag brackets the zero-timeout take, which returns at once and leaves
                    // dispatcherEvent null when nothing is queued.
                    this.tryTakeInProgress = true;
                    this.dispatcherQueue.TryTake(out this.dispatcherEvent, 0, this.cancellationTokenSource.Token);
                    this.tryTakeInProgress = false;

                    TypeCache? cache;

                    try
                    {
                        if (this.dispatcherEvent != null)
                        {
                            // Looks up the event's own type first, then each of its interfaces, so
                            // an event for a concrete type reaches a cache registered under an
                            // interface.
                            if (!this.cachedEntities.TryGetValue(this.dispatcherEvent.ItemType, out cache))
                            {
                                foreach (Type itf in this.dispatcherEvent.ItemType.GetInterfaces())
                                {
                                    if (this.cachedEntities.TryGetValue(itf, out cache))
                                    {
                                        break;
                                    }
                                }
                            }

                            if (cache == null)
                            {
                                // This is a cached dispatcher therefore such notification should not come.
                                throw new InvalidOperationException(Localizer.Localize("An entity has been reported to the EntityCache whose type is not cached."));
                            }

                            switch (this.dispatcherEvent.DataEvent)
                            {
                                // Created and modified items are reloaded from the store, because
                                // the event carries only the id and type.
                                case DataEvent.ItemCreated:
                                case DataEvent.ItemModified:
                                    object? entity;
                                    using (var context = this.dataContextFactory.CreateContext())
                                    {
                                        entity = context.LoadWithOwnedObjects(this.dispatcherEvent.ItemId!, this.dispatcherEvent.ItemType);

                                        if (entity == null)
                                        {
                                            cache.EntitiesById.TryRemove(this.dispatcherEvent.ItemId!, out _);
                                            // continue leaves the using block and still runs the
                                            // finally block, which clears dispatcherEvent.
                                            continue;
                                        }

                                        cache.EntitiesById[this.dispatcherEvent.ItemId!] = entity;
                                    }
                                    break;
                                case DataEvent.ItemDeleted:
                                    cache.EntitiesById.TryRemove(this.dispatcherEvent.ItemId!, out _);
                                    break;
                            }
                        }
                    }
                    catch (Exception) when (!this.isDisposed)
                    {
                        // An event that cannot be applied is dropped so the consumer keeps running.
                    }
                    finally
                    {
                        // Clearing here, even after a failure, lets WaitForDispatcherQueueAsync
                        // see that the event is finished.
                        this.dispatcherEvent = null;
                    }
                }
            }, this.cancellationTokenSource.Token);
        }
        #endregion

        #region Nested Types

        /// <summary>
        /// Per-type state: the entities by id and whether a LazyLoadAll type still needs its full
        /// load.
        /// </summary>
        class TypeCache
        {
            #region Constructors

            public TypeCache(LoadBehavior loadBehavior)
            {
                this.LoadBehavior = loadBehavior;
            }

            #endregion

            #region Properties

            public ConcurrentDictionary<object, object> EntitiesById { get; } = new();

            public LoadBehavior LoadBehavior { get; }

            public bool AreAllEntitiesLoaded { get; set; }

            /// <summary>
            /// Example: a LazyLoadAll cache starts with AreAllEntitiesLoaded false, so this is true
            /// until LoadAllEntities finishes once. Any other behavior always gives false.
            /// </summary>
            public bool ShouldLoadAllEntities => this.LoadBehavior == LoadBehavior.LazyLoadAll && !this.AreAllEntitiesLoaded;

            #endregion
        }

        #endregion
    }
}
