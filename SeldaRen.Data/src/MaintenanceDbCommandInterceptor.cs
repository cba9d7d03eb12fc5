using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore.Diagnostics;

namespace SeldaRen.Data;

/// <summary>
/// Refuses the database commands that change data while the server is in maintenance mode;
/// queries still run, so the start (which reads settings from the database) completes.
/// </summary>
public class MaintenanceDbCommandInterceptor : DbCommandInterceptor
{
  /// <summary>
  /// Gets or sets whether the server is in maintenance mode; it holds for all contexts.
  /// </summary>
  public static bool MaintenanceMode { get; set; }

  public override InterceptionResult<DbDataReader> ReaderExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result)
  {
    ThrowIfMaintenance(command);
    return result;
  }

  public override ValueTask<InterceptionResult<DbDataReader>> ReaderExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<DbDataReader> result, CancellationToken cancellationToken = default)
  {
    ThrowIfMaintenance(command);
    return ValueTask.FromResult(result);
  }

  public override InterceptionResult<int> NonQueryExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<int> result)
  {
    ThrowIfMaintenance(command);
    return result;
  }

  public override ValueTask<InterceptionResult<int>> NonQueryExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<int> result, CancellationToken cancellationToken = default)
  {
    ThrowIfMaintenance(command);
    return ValueTask.FromResult(result);
  }

  public override InterceptionResult<object> ScalarExecuting(DbCommand command, CommandEventData eventData, InterceptionResult<object> result)
  {
    ThrowIfMaintenance(command);
    return result;
  }

  public override ValueTask<InterceptionResult<object>> ScalarExecutingAsync(DbCommand command, CommandEventData eventData, InterceptionResult<object> result, CancellationToken cancellationToken = default)
  {
    ThrowIfMaintenance(command);
    return ValueTask.FromResult(result);
  }

  private static void ThrowIfMaintenance(DbCommand command)
  {
    var text = command.CommandText.TrimStart();
    if (MaintenanceMode
        && !text.StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)
        && !text.StartsWith("WITH", StringComparison.OrdinalIgnoreCase))
    {
      throw new InvalidOperationException(Localization.Localizer.Instance.Localize("The server is in maintenance mode."));
    }
  }
}
