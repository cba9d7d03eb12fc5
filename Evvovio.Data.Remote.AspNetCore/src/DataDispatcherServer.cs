/*
 * Turns AfterSaveEvent notifications from the event bus into DataDispatcherMessage objects and
 * passes them to each registered processor. StartDispatching subscribes to the bus, and
 * StopDispatching and DisposeAsync unsubscribe. Only objects whose class or an implemented
 * interface is in DispatchedTypes are included, each reduced to id, parent id and interface type
 * name. A message with no created, modified or deleted item is not passed on. A counter of running
 * handlers lets disposal wait for them, for at most 30 seconds.
 */
using Evvovio.Core;
using Evvovio.Core.EventBus;
using Evvovio.Core.Extensions;
using Evvovio.Core.Logging;
using Evvovio.Data.EventBus;
using Evvovio.Data.Extensions;
using Evvovio.Data.TypeMapping;
using Microsoft.Extensions.DependencyInjection;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Evvovio.Data.Remote.AspNetCore
{
    public sealed class DataDispatcherServer : IDataDispatcherServer, IAsyncDisposable
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IEventBusService eventBus;
        private readonly ITypeMapping typeMapping;
        /// <summary>
        /// Number of handlers in progress; changed only through Interlocked in the event handler
        /// and polled by DisposeAsync.
        /// </summary>
        private int executionCount;
        private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();
        /// <summary>
        /// Holds both classes and interfaces, and is filled by the AddTypes extension or through
        /// ConfigureDispatcher.
        /// </summary>
        public ICollection<Type> DispatchedTypes { get; } = new HashSet<Type>();
        public ICollection<IDataDispatcherServerProcessor> Processors { get; } = new List<IDataDispatcherServerProcessor>();

        public DataDispatcherServer(IServiceProvider serviceProvider)
        {
            serviceProvider.ThrowIfNull(nameof(serviceProvider));
            this.serviceProvider = serviceProvider;
            // Both services are resolved once, here; GetRequiredService throws if either is not
            // registered.
            eventBus = this.serviceProvider.GetRequiredService<IEventBusService>();
            typeMapping = this.serviceProvider.GetRequiredService<ITypeMapping>();
        }

        /// <summary>
        /// Each call adds another subscription, so calling it twice makes every event go through
        /// the handler twice.
        /// </summary>
        public void StartDispatching()
        {
            eventBus.EventRaised += EventBus_EventRaised;
            Log.Debug("Data dispatching started.");
        }

        public void StopDispatching()
        {
            eventBus.EventRaised -= EventBus_EventRaised;
            Log.Debug("Data dispatching stopped.");
        }

        /// <summary>
        /// Unsubscribes first so no new handler starts, then polls the counter every 100 ms; after
        /// 30 seconds Task.Delay throws TaskCanceledException, which is logged, and disposal
        /// returns while handlers may still be running.
        /// </summary>
        public async ValueTask DisposeAsync()
        {
            Log.Debug("Data dispatcher Server disposed.");
            eventBus.EventRaised -= EventBus_EventRaised;
            using var cts = new CancellationTokenSource();
            cts.CancelAfter(TimeSpan.FromSeconds(30));
            try
            {
                while (executionCount > 0)
                {
                    await Task.Delay(TimeSpan.FromMilliseconds(100), cts.Token).ConfigureAwait(false);
                }
            }
            catch (TaskCanceledException)
            {
                Log.Warning("DisposeAsync timed out.");
            }
        }

        /// <summary>
        /// Type is the name of the mapped interface type, not of the concrete class.
        /// </summary>
        private void AddToDispatcherMessage(IEnumerable<object> dispatchedItems, ICollection<DataDispatcherObjectIdentifier> identifierCollection)
        {
            foreach (var item in dispatchedItems)
            {
                var dispatcherItem = new DataDispatcherObjectIdentifier
                {
                    Id = IdAccess.GetId(item),
                    ParentId = item.GetParentId<object>(),
                    Type = typeMapping.GetInterfaceType(item.GetType()).Name
                };
                identifierCollection.Add(dispatcherItem);
            }
        }

        /// <summary>
        /// Counts itself in executionCount through the Interlocked increment and decrement
        /// delegates given to TemporaryValueChange around the whole handling.
        /// </summary>
        private async void EventBus_EventRaised(object sender, ValueEventArgs<Core.EventBus.IBusEvent> ea)
        {
            // Any bus event other than AfterSaveEvent is ignored.
            if (ea.Value is not AfterSaveEvent evt) return;
            using (new TemporaryValueChange(() => Interlocked.Increment(ref executionCount), () => Interlocked.Decrement(ref executionCount)))
            {
                var dataDispatcherMessage = new DataDispatcherMessage { MessageId = Guid.NewGuid(), Timestamp = DateTime.UtcNow };
                AddToDispatcherMessage(evt.CreatedObjects.Where(IsDispatchedType), dataDispatcherMessage.CreatedItems);
                AddToDispatcherMessage(evt.LogicalModifiedObjects.Where(IsDispatchedType), dataDispatcherMessage.ModifiedItems);
                AddToDispatcherMessage(evt.DeletedObjects.Where(IsDispatchedType), dataDispatcherMessage.DeletedItems);

                if (dataDispatcherMessage.CreatedItems.Any() ||
                    dataDispatcherMessage.ModifiedItems.Any() ||
                    dataDispatcherMessage.DeletedItems.Any())
                {
                    try
                    {
                        // A failure in any processor is caught and logged here, so it does not
                        // leave the handler.
                        await Processors.ForEachAsync(x => x.Process(dataDispatcherMessage)).ConfigureAwait(false);
                    }
                    catch (Exception ex)
                    {
                        Log.Error(ex, "Processing of data dispatcher message failed.");
                    }
                }
            }
        }

        /// <summary>
        /// Checks an exact class match first, then any implemented interface; base classes are not
        /// looked at, so a class that implements a registered IOrder matches, but a subclass of a
        /// registered class does not.
        /// </summary>
        private bool IsDispatchedType(object item)
        {
            var type = item.GetType();
            if (DispatchedTypes.Contains(type))
            {
                return true;
            }
            return type.GetInterfaces().Any(x => DispatchedTypes.Contains(x));
        }
    }
}
