/*
 * Registers and starts the server side data dispatcher. AddDataDispatcher puts the library's
 * dispatcher services into the container, plus a polling dispatcher that also serves as
 * IDataDispatcher. UseDataDispatcher reads configuration flags that turn on SignalR, the database
 * processor and forwarding of stored entries.
 */
using System;
using Evvovio.BusinessModel;
using Evvovio.Core;
using Evvovio.Core.Configuration;
using Evvovio.Core.Logging;
using Evvovio.Data;
using Evvovio.Data.Remote.AspNetCore;
using Evvovio.Metadata;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Serilog;

namespace SeldaRen.Data;

public static class ServerDataDispatcherDependencyInjectionMethods
{
  private static readonly ILogger Log = Serilog.Log.Logger.ForCurrentClass();

  public static void AddDataDispatcher(this IServiceCollection serviceCollection)
  {
    DataDispatcherServerDepedencyInjectionExtensions.AddDataDispatcher(serviceCollection);
    serviceCollection.TryAddSingleton<ServerPollingDataDispatcher>();
    // Resolves to the same singleton registered above; TryAdd keeps any earlier registration of
    // either type.
    serviceCollection.TryAddSingleton<IDataDispatcher>(sp => sp.GetRequiredService<ServerPollingDataDispatcher>());
  }

  public static void UseDataDispatcher(this IApplicationBuilder app)
  {
    ArgumentGuard.ThrowIfNull(app);
    var configuration = app.ApplicationServices.GetRequiredService<IConfiguration>();
    var signalrEnabled = configuration.GetValue<bool>(DataDispatcherConfiguration.SignalRDataDispatcherEnabled);
    var databaseEnabled = configuration.GetValue<bool>(DataDispatcherConfiguration.DatabaseDataDispatcherEnabled);
    var serverBuilder = DataDispatcherServerDepedencyInjectionExtensions.UseDataDispatcher(app);
    // One id per startup, used by the database processor as SenderId and handed to the polling
    // dispatcher as its InstanceId.
    var instanceId = Guid.NewGuid();
    if (signalrEnabled)
    {
      serverBuilder.EnableSignalR(true);
    }

    if (databaseEnabled)
    {
      serverBuilder.AddProcessor(new DataDispatcherServerDatabaseProcessor(app.ApplicationServices) { InstanceId = instanceId } );
    }

    // Types from the business model assembly are registered only when at least one channel is on.
    if(signalrEnabled || databaseEnabled)
    {
      serverBuilder.ConfigureDispatcher(x => x.AddTypes(typeof(IAkt).Assembly));
    }
    else
    {
      Log.Warning("DataDispatcherServer is disabled.");
    }

    //Forward all DataDispatchEntries from the database over the dispatcher.
    if (configuration.GetValue<bool>(DataDispatcherConfiguration.ForwardDataDispatcherDatabaseEntries))
    {
      // Forwarding is checked separately from the two flags above, so it can start even when both
      // are off.
      var dispatcher = app.ApplicationServices.GetRequiredService<ServerPollingDataDispatcher>();
      // A missing setting reads as 0, which gives TimeSpan.Zero as the interval.
      dispatcher.PollingInterval = TimeSpan.FromSeconds(configuration.GetValue<int>(DataDispatcherConfiguration.DatabaseDataDispatcherPollingIntervalInSeconds));
      dispatcher.InstanceId = instanceId;
      dispatcher.Start();
    }
  }
}
