using Evvovio.Core.Configuration;

namespace SeldaRen.Data;

/// <summary>
/// The settings of the data dispatcher (change notifications).
/// </summary>
public enum DataDispatcherConfiguration
{
  /// <summary>Changes are sent to the clients over SignalR (/datadispatcherhub).</summary>
  [Configuration("DataDispatcher\\SignalREnabled")]
  SignalRDataDispatcherEnabled,

  /// <summary>Changes are written as rows of the legacy DataDispatch table.</summary>
  [Configuration("DataDispatcher\\DatabaseEnabled")]
  DatabaseDataDispatcherEnabled,

  /// <summary>Rows of the DataDispatch table written by others are forwarded to the clients.</summary>
  [Configuration("DataDispatcher\\ForwardDatabaseEntries")]
  ForwardDataDispatcherDatabaseEntries,

  /// <summary>Interval in seconds in which the DataDispatch table is polled.</summary>
  [Configuration("DataDispatcher\\DatabasePollingIntervalInSeconds")]
  DatabaseDataDispatcherPollingIntervalInSeconds,
}
