/*
 * Polls for data changes every five seconds through the base dispatcher. After the base has
 * handled a batch, the batch is forwarded as one message to the SignalR server processor. The
 * message groups items into created, updated and deleted, and identifies each item by id and type
 * name. Each batch gets a new message id and a UTC timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evvovio.Common;
using Evvovio.Common.Features;
using Evvovio.Core;
using Evvovio.Core.RecurringTasks;
using Evvovio.Data;
using Evvovio.Data.Remote.AspNetCore;
using Evvovio.Data.TypeMapping;
using Evvovio.License;

namespace SeldaRen.Data
{
    public class ServerPollingDataDispatcher : PollingDataDispatcher
    {
        private readonly IDataDispatcherServerProcessor processor;

        public ServerPollingDataDispatcher(SignalRDataDispatcherServerProcessor processor,
            IDataContextFactory dataContextFactory,
            ITypeMapping typeMapping, IRecurringTaskService recurringTaskService)
            : base(dataContextFactory, typeMapping, recurringTaskService)
        {
            // Setting the interval in the constructor replaces the base default for every poll.
            PollingInterval = TimeSpan.FromSeconds(5);
            this.processor = ArgumentGuard.ThrowIfNull(processor, nameof(processor));
        }

        protected override async Task ProcessEventArgsAsync(IEnumerable<DataDispatcherEventArgs> eventArgsList)
        {
            // Base processing runs first. If it throws, no message is sent for that batch.
            await base.ProcessEventArgsAsync(eventArgsList).ConfigureAwait(false);

            var message = new Evvovio.Data.Remote.DataDispatcherMessage
            {
                MessageId = Guid.NewGuid(),
                Timestamp = DateTime.UtcNow,
                CreatedItems =
                    eventArgsList
                        .Where(x => x.DataEvent == DataEvent.Created)
                        .Select(x => new Evvovio.Data.Remote.DataDispatcherObjectIdentifier
                        {
                            Id = x.ItemId,
                            Type = x.ItemType.Name
                        })
                        .ToHashSet(),
                ModifiedItems =
                    eventArgsList
                        .Where(x => x.DataEvent == DataEvent.Updated)
                        .Select(x => new Evvovio.Data.Remote.DataDispatcherObjectIdentifier
                            {
                                Id = x.ItemId,
                                Type = x.ItemType.Name
                            })
                        .ToHashSet(),
                DeletedItems =
                    eventArgsList
                        .Where(x => x.DataEvent == DataEvent.Deleted)
                        .Select(x => new Evvovio.Data.Remote.DataDispatcherObjectIdentifier
                            {
                                Id = x.ItemId,
                                Type = x.ItemType.Name
                            })
                        .ToHashSet()
            };
            // Awaiting here means the batch counts as done only after the processor has taken the
            // message.
            await processor.Process(message).ConfigureAwait(false);
        }
    }
}
