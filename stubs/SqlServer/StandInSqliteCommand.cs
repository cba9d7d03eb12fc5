// Part of the SQL Server stand-in (see StandInSqlServer.cs).
using Microsoft.Data.Sqlite;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
/// A SQLite command that takes its text in the SQL Server dialect and answers a COUNT with an
/// int, as SQL Server does.
/// </summary>
public class StandInSqliteCommand : SqliteCommand
{
    public override string CommandText
    {
        get => base.CommandText;
        set => base.CommandText = SqlServerDialect.Translate(value);
    }

    public override object ExecuteScalar()
    {
        var result = base.ExecuteScalar();
        return result is long count && SqlServerDialect.IsCount(CommandText) ? checked((int)count) : result;
    }
}
