using Evvovio.Core;
using Evvovio.Core.Collections;
using Microsoft.AspNetCore.SignalR;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evvovio.Data.Remote.AspNetCore
{
    /// <summary>
    /// Sends each message as "DataDispatch" to the clients of the <see cref="DataDispatcherHub"/>
    /// and keeps the recent ones for clients that ask for them over HTTP.
    /// </summary>
    public sealed class SignalRDataDispatcherServerProcessor : IDataDispatcherServerProcessor
    {
        /// <summary>
        /// How many recent messages are kept.
        /// </summary>
        private const int RecentMessageCount = 1000;

        private readonly IHubContext<DataDispatcherHub> hubContext;
        private readonly ConcurrentRingBuffer<DataDispatcherMessage> recentMessages = new(RecentMessageCount);

        public SignalRDataDispatcherServerProcessor(IHubContext<DataDispatcherHub> hubContext)
        {
            this.hubContext = ArgumentGuard.ThrowIfNull(hubContext);
        }

        public async Task Process(DataDispatcherMessage dataDispatcherMessage)
        {
            ArgumentGuard.ThrowIfNull(dataDispatcherMessage);

            recentMessages.Add(dataDispatcherMessage);
            await hubContext.Clients.All.SendAsync("DataDispatch", dataDispatcherMessage).ConfigureAwait(false);
        }

        /// <summary>
        /// Gets the kept messages stamped after the given UTC time, oldest first.
        /// </summary>
        public IEnumerable<DataDispatcherMessage> GetMessages(DateTime timestamp)
        {
            return recentMessages.Where(x => x.Timestamp > timestamp).ToList();
        }
    }
}
