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
        // SQL Server lets readers work beside a writer and waits for locks; SQLite does so in WAL
        // mode with a busy timeout. Without them a save beside a query failed as "database is locked".
        using (var pragma = base.CreateCommand())
        {
            pragma.CommandText = "PRAGMA busy_timeout = 30000; PRAGMA journal_mode = WAL;";
            pragma.ExecuteNonQuery();
        }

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
