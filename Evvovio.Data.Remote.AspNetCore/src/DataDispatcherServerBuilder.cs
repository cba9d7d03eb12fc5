/*
 * Fluent setup object returned by UseDataDispatcher. It casts the registered IDataDispatcherServer
 * singleton to DataDispatcherServer, then lets the caller map the SignalR hub, add processors and
 * adjust the server. Each method returns the same builder so calls can be chained.
 */
using Evvovio.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Evvovio.Data.Remote.AspNetCore
{
    public class DataDispatcherServerBuilder
    {
        private readonly IApplicationBuilder applicationBuilder;
        private readonly DataDispatcherServer dataDispatcherServer;

        internal DataDispatcherServerBuilder(IApplicationBuilder applicationBuilder)
        {
            this.applicationBuilder = applicationBuilder;
            // The cast throws InvalidCastException when a different IDataDispatcherServer
            // implementation is registered.
            this.dataDispatcherServer = (DataDispatcherServer)applicationBuilder.ApplicationServices.GetRequiredService<IDataDispatcherServer>();
        }

        /// <summary>
        /// Adds routing, maps the hub at /datadispatcherhub, adding authorization middleware and
        /// requiring authorization when useAuthorization is true, and registers the SignalR
        /// processor from the container so that dispatcher messages reach it.
        /// </summary>
        public DataDispatcherServerBuilder EnableSignalR(bool useAuthorization = true)
        {
            this.applicationBuilder.UseRouting();
            if (useAuthorization)
            {
                this.applicationBuilder.UseAuthorization();
                this.applicationBuilder.UseEndpoints(endpoints =>
                {
                    endpoints.MapHub<DataDispatcherHub>("/datadispatcherhub").RequireAuthorization();
                });
            }
            else
            {
                this.applicationBuilder.UseEndpoints(endpoints =>
                {
                    endpoints.MapHub<DataDispatcherHub>("/datadispatcherhub");
                });
            }

            this.dataDispatcherServer.Processors.Add(applicationBuilder.ApplicationServices.GetRequiredService<SignalRDataDispatcherServerProcessor>());

            return this;
        }

        public DataDispatcherServerBuilder AddProcessor(IDataDispatcherServerProcessor processor)
        {
            this.dataDispatcherServer.Processors.Add(processor);
            return this;
        }

        public DataDispatcherServerBuilder ConfigureDispatcher(Action<IDataDispatcherServer> configureDataDispatcher)
        {
            // A null action is ignored.
            configureDataDispatcher?.Invoke(this.dataDispatcherServer);

            return this;
        }
    }
}
