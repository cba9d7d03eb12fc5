// Part of the SQL Server stand-in (see StandInSqlServer.cs).
using System.Data.Common;
using System.Text;
using System.Text.RegularExpressions;

namespace Microsoft.EntityFrameworkCore;

/// <summary>
/// Translates the SQL Server dialect that the project's given SQL uses into SQLite:
/// GETUTCDATE(), DATEADD(mi, n, date) and the SYS.OBJECTS catalog of default constraints.
/// </summary>
public static class SqlServerDialect
{
    /// <summary>
    /// EF Core's SQLite text format of DateTime values, so that the results compare with stored dates.
    /// </summary>
    private const string DateFormat = "'%Y-%m-%d %H:%M:%f'";

    private const string Catalog = "sys_objects";

    private static readonly Regex GetUtcDate = new(@"\bGETUTCDATE\s*\(\s*\)", RegexOptions.IgnoreCase);
    private static readonly Regex SysObjects = new(@"\bSYS\s*\.\s*OBJECTS\b", RegexOptions.IgnoreCase);
    private static readonly Regex DateAdd = new(@"\bDATEADD\s*\(", RegexOptions.IgnoreCase);
    private static readonly Regex Count = new(@"^\s*SELECT\s+COUNT\s*\(", RegexOptions.IgnoreCase);

    private static readonly Dictionary<string, string> DateParts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["mi"] = "minutes", ["n"] = "minutes", ["minute"] = "minutes",
        ["ss"] = "seconds", ["s"] = "seconds", ["second"] = "seconds",
        ["hh"] = "hours", ["hour"] = "hours",
        ["dd"] = "days", ["d"] = "days", ["day"] = "days",
    };

    public static string Translate(string sql)
    {
        if (string.IsNullOrEmpty(sql))
        {
            return sql;
        }

        sql = GetUtcDate.Replace(sql, $"strftime({DateFormat}, 'now')");
        sql = SysObjects.Replace(sql, Catalog);
        return TranslateDateAdd(sql);
    }

    public static bool IsCount(string sql) => sql != null && Count.IsMatch(sql);

    /// <summary>
    /// Creates the catalog table that stands for SYS.OBJECTS.
    /// </summary>
    public static void EnsureCatalog(DbConnection connection)
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"CREATE TABLE IF NOT EXISTS {Catalog} (NAME TEXT PRIMARY KEY, TYPE_DESC TEXT NOT NULL, PARENT_TABLE TEXT)";
        command.ExecuteNonQuery();
    }

    /// <summary>
    /// Lists a default constraint in the catalog.
    /// </summary>
    public static void AddDefaultConstraint(DbConnection connection, string name, string table)
    {
        using var command = connection.CreateCommand();
        command.CommandText = $"INSERT OR IGNORE INTO {Catalog} (NAME, TYPE_DESC, PARENT_TABLE) VALUES ($name, 'DEFAULT_CONSTRAINT', $table)";
        AddParameter(command, "$name", name);
        AddParameter(command, "$table", table);
        command.ExecuteNonQuery();
    }

    private static void AddParameter(DbCommand command, string name, object value)
    {
        var parameter = command.CreateParameter();
        parameter.ParameterName = name;
        parameter.Value = value;
        command.Parameters.Add(parameter);
    }

    /// <summary>
    /// DATEADD(part, n, date) becomes strftime(format, date, n || ' unit').
    /// </summary>
    private static string TranslateDateAdd(string sql)
    {
        var match = DateAdd.Match(sql);
        while (match.Success)
        {
            var arguments = SplitArguments(sql, match.Index + match.Length, out var end);
            if (arguments.Count != 3 || !DateParts.TryGetValue(arguments[0].Trim(), out var unit))
            {
                throw new NotSupportedException($"SQL Server stand-in: unsupported DATEADD in '{sql}'.");
            }

            var date = TranslateDateAdd(arguments[2].Trim());
            var replacement = $"strftime({DateFormat}, {date}, ({arguments[1].Trim()}) || ' {unit}')";
            sql = sql.Substring(0, match.Index) + replacement + sql.Substring(end + 1);
            match = DateAdd.Match(sql, match.Index + replacement.Length);
        }

        return sql;
    }

    /// <summary>
    /// Splits the arguments of a call at the top-level commas, from <paramref name="start"/> up to
    /// the closing parenthesis (returned in <paramref name="end"/>).
    /// </summary>
    private static List<string> SplitArguments(string sql, int start, out int end)
    {
        var arguments = new List<string>();
        var current = new StringBuilder();
        var depth = 0;
        var quoted = false;
        for (var i = start; i < sql.Length; i++)
        {
            var c = sql[i];
            if (c == '\'')
            {
                quoted = !quoted;
            }
            else if (!quoted && c == '(')
            {
                depth++;
            }
            else if (!quoted && c == ')')
            {
                if (depth == 0)
                {
                    arguments.Add(current.ToString());
                    end = i;
                    return arguments;
                }

                depth--;
            }
            else if (!quoted && c == ',' && depth == 0)
            {
                arguments.Add(current.ToString());
                current.Clear();
                continue;
            }

            current.Append(c);
        }

        throw new NotSupportedException($"SQL Server stand-in: unbalanced parentheses in '{sql}'.");
    }
}
