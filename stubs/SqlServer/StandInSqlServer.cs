// Stand-in for SQL Server on machines without one (used where UseStandIns is true, see
// Directory.Build.props). UseSqlServer hands on to Microsoft.EntityFrameworkCore.Sqlite: every
// database named in the connection string ("Database=...") is a SQLite file "<Database>.db" in the
// folder named by the environment variable SQLSERVER_STANDIN_FOLDER (default: the folder
// "SqlServerStandIn" in the working directory). The real server already holds the tables, so the
// stand-in creates the tables of the context's model the first time a database is opened (text
// columns compare case-insensitively, as with SQL Server's default collation). The
// SQL Server dialect that the project's given SQL uses is translated per command, at the
// connection level (raw ADO.NET commands bypass EF interceptors): see SqlServerDialect.
using System.Data.Common;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
/// The stand-in's UseSqlServer.
/// </summary>
public static class SqlServerDbContextOptionsExtensions
{
    /// <summary>
    /// The environment variable that names the folder of the database files.
    /// </summary>
    public const string FolderVariable = "SQLSERVER_STANDIN_FOLDER";

    /// <summary>
    /// Configures the context to use the SQLite file of the connection string's database.
    /// </summary>
    public static DbContextOptionsBuilder UseSqlServer(this DbContextOptionsBuilder optionsBuilder, string connectionString)
    {
        var database = new DbConnectionStringBuilder { ConnectionString = connectionString }.TryGetValue("Database", out var name)
            ? name?.ToString()
            : null;
        if (string.IsNullOrEmpty(database))
        {
            throw new ArgumentException("The connection string names no database.", nameof(connectionString));
        }

        var folder = Environment.GetEnvironmentVariable(FolderVariable);
        if (string.IsNullOrEmpty(folder))
        {
            folder = Path.Combine(Directory.GetCurrentDirectory(), "SqlServerStandIn");
        }

        Directory.CreateDirectory(folder);
        var file = Path.GetFullPath(Path.Combine(folder, database + ".db"));

        return optionsBuilder
            .UseSqlite($"Data Source={file}")
            .ReplaceService<ISqliteRelationalConnection, StandInRelationalConnection>();
    }
}
