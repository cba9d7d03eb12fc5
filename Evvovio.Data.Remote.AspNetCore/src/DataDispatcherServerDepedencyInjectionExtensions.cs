/*
 * AddDataDispatcher registers SignalR and adds the dispatcher server and its SignalR processor as
 * singletons with TryAdd, so registrations made earlier are kept. UseDataDispatcher has to run
 * afterwards: it resolves the server, starts listening to the event bus at once and returns a
 * builder for the rest of the setup.
 */
using Evvovio.Core;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Evvovio.Data.Remote.AspNetCore
{
    public static class DataDispatcherServerDepedencyInjectionExtensions
    {
        public static void AddDataDispatcher(this IServiceCollection serviceCollection)
        {
            serviceCollection.AddSignalR();
            serviceCollection.TryAddSingleton<IDataDispatcherServer, DataDispatcherServer>();
            serviceCollection.TryAddSingleton<SignalRDataDispatcherServerProcessor>();
        }

        public static DataDispatcherServerBuilder UseDataDispatcher(this IApplicationBuilder applicationBuilder)
        {
            applicationBuilder.ThrowIfNull(nameof(applicationBuilder));

            var dataDispatcherServer = applicationBuilder.ApplicationServices.GetRequiredService<IDataDispatcherServer>();
            dataDispatcherServer.StartDispatching();
            return new DataDispatcherServerBuilder(applicationBuilder);
        }
    }
}
