/*
 * SignalR hub that the builder maps to /datadispatcherhub; on each new connection it logs the
 * connection id and sends the caller a DataDispatch message with only a new id and the current UTC
 * time.
 */
using Evvovio.Core.Logging;
using Microsoft.AspNetCore.SignalR;
using Serilog;
using System;
using System.Threading.Tasks;

namespace Evvovio.Data.Remote.AspNetCore
{
    public class DataDispatcherHub : Hub
    {
        private static readonly Serilog.ILogger Log = Serilog.Log.Logger.ForCurrentClass();

        public async override Task OnConnectedAsync()
        {
            Log.Debug("Connection established with id {@ConnectionId}", Context.ConnectionId);
            await base.OnConnectedAsync().ConfigureAwait(false);
            await Clients.Caller.SendAsync("DataDispatch", new DataDispatcherMessage { MessageId = Guid.NewGuid(), Timestamp = DateTime.UtcNow }).ConfigureAwait(false);
        }
    }
}
