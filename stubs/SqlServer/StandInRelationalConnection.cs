// Part of the SQL Server stand-in (see StandInSqlServer.cs).
using System.Data.Common;
using System.Reflection;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Migrations;
using Microsoft.EntityFrameworkCore.Migrations.Operations;
using Microsoft.EntityFrameworkCore.Sqlite.Storage.Internal;
using Microsoft.EntityFrameworkCore.Storage;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
/// EF's SQLite connection, opening <see cref="StandInSqliteConnection"/>s and creating the tables of
/// the context's model on the first open of a database file.
/// </summary>
public class StandInRelationalConnection : SqliteRelationalConnection
{
    private static readonly MethodInfo InitializeDbConnection = typeof(SqliteRelationalConnection)
        .GetMethod("InitializeDbConnection", BindingFlags.Instance | BindingFlags.NonPublic)!;

    private static readonly HashSet<string> CreatedModels = new();

    public StandInRelationalConnection(
        RelationalConnectionDependencies dependencies,
        IRawSqlCommandBuilder rawSqlCommandBuilder,
        IDiagnosticsLogger<DbLoggerCategory.Infrastructure> logger)
        : base(dependencies, rawSqlCommandBuilder, logger)
    {
    }

    protected override DbConnection CreateDbConnection()
    {
        var connection = new StandInSqliteConnection(GetValidatedConnectionString());
        InitializeDbConnection.Invoke(this, new object[] { connection });
        var context = Context;
        connection.Opened += () => CreateTables(context, connection);
        return connection;
    }

    /// <summary>
    /// Creates the tables (and their indexes) of the model that the database file lacks, and lists
    /// their default constraints in the catalog.
    /// </summary>
    private static void CreateTables(DbContext context, StandInSqliteConnection connection)
    {
        var key = connection.DataSource + "|" + context.GetType().FullName;
        lock (CreatedModels)
        {
            if (CreatedModels.Contains(key))
            {
                return;
            }

            var existing = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            using (var command = connection.CreateCommand())
            {
                command.CommandText = "SELECT name FROM sqlite_master WHERE type = 'table'";
                using var reader = command.ExecuteReader();
                while (reader.Read())
                {
                    existing.Add(reader.GetString(0));
                }
            }

            var model = context.GetService<IDesignTimeModel>().Model;
            var operations = context.GetService<IMigrationsModelDiffer>()
                .GetDifferences(null, model.GetRelationalModel())
                .Where(o => o switch
                {
                    CreateTableOperation t => !existing.Contains(t.Name),
                    CreateIndexOperation i => !existing.Contains(i.Table),
                    _ => false
                })
                .ToList();

            // SQL Server's default collation compares text case-insensitively.
            foreach (var column in operations.OfType<CreateTableOperation>().SelectMany(t => t.Columns).Where(c => c.ClrType == typeof(string)))
            {
                column.Collation ??= "NOCASE";
            }

            foreach (var migrationCommand in context.GetService<IMigrationsSqlGenerator>().Generate(operations, model))
            {
                Execute(connection, migrationCommand.CommandText);
            }

            foreach (var table in operations.OfType<CreateTableOperation>())
            {
                foreach (var column in table.Columns.Where(c => c.DefaultValueSql != null || c.DefaultValue != null))
                {
                    SqlServerDialect.AddDefaultConstraint(connection, $"DF_{table.Name}_{column.Name}", table.Name);
                }
            }

            CreatedModels.Add(key);
        }
    }

    private static void Execute(DbConnection connection, string sql)
    {
        using var command = connection.CreateCommand();
        command.CommandText = sql;
        command.ExecuteNonQuery();
    }
}
