// Part of the SQL Server stand-in (see StandInSqlServer.cs).
using Microsoft.Data.Sqlite;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
/// A SQLite connection whose commands speak the SQL Server dialect of <see cref="SqlServerDialect"/>.
/// </summary>
public class StandInSqliteConnection : SqliteConnection
{
    public StandInSqliteConnection(string connectionString) : base(connectionString)
    {
    }

    /// <summary>
    /// Raised after each open.
    /// </summary>
    public event Action Opened;

    public override void Open()
    {
        base.Open();
        SqlServerDialect.EnsureCatalog(this);
        Opened?.Invoke();
    }

    public override SqliteCommand CreateCommand()
    {
        var command = base.CreateCommand();
        return new StandInSqliteCommand
        {
            Connection = this,
            CommandTimeout = command.CommandTimeout,
            Transaction = command.Transaction
        };
    }
}
