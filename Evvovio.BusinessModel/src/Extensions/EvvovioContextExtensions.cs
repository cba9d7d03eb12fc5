/*
 * Turns a stored XML filter into raw SQL queries over the data context for Akten, Termine,
 * Dokumente, Personen, OffenePosten and Leistungen. Each public method parses the filter's root
 * element and uses its WhereSql text as the WHERE clause. It returns the unfiltered set when
 * filterXml or WhereSql is empty. Where an RA or SB attribute holds the marker #SB#, a regex swaps
 * the short code in the matching equality inside WhereSql for currentSb. FormatSql escapes braces
 * and rewrites day-first date casts, and the text, prefixed by a SELECT with any needed joins, is
 * passed to FromSqlRaw.
 */
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Evvovio.Core;
using Evvovio.Core.Localization;
using Evvovio.Data;
using Evvovio.Data.Extensions;

namespace Evvovio.BusinessModel.Extensions
{
    public static class EvvovioContextExtensions
    {
        /// <summary>
        /// Resolved once when the class is first used; only the Betreibungen error in
        /// GetTermineFromFilter goes through it.
        /// </summary>
        private static readonly ILocalizationService Localizer = Localization.Localizer.Instance;

        /// <summary>
        /// Matches CAST(N'DD.MM.YYYY' AS DateTime), ignoring case; each unescaped dot accepts any
        /// character as separator, and a value with a time part does not match because the quote
        /// must follow the year.
        /// </summary>
        private static readonly Regex DateCastRegex = new Regex(@"CAST\(N'[0-9][0-9].[0-9][0-9].[0-9][0-9][0-9][0-9]' AS DateTime\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// Same as above, with a time part in the form DD.MM.YYYY hh:mm:ss.
        /// </summary>
        private static readonly Regex DateTimeCastRegex = new Regex(@"CAST\(N'[0-9][0-9].[0-9][0-9].[0-9][0-9][0-9][0-9] [0-9][0-9]:[0-9][0-9]:[0-9][0-9]' AS DateTime\)", RegexOptions.Compiled | RegexOptions.IgnoreCase);
        /// <summary>
        /// These four patterns capture prefix, a 1–3 character letter-or-digit code and closing
        /// quote, so a replacement of ${1}value${3} swaps only the code: Akten.RA = N'AB' with
        /// currentSb XY becomes Akten.RA = N'XY'. Longer codes or other characters are not matched
        /// and stay unchanged; matching is case-sensitive.
        /// </summary>
        private static readonly Regex SqlQueryTerminSbRegex = new Regex(@"(Termin\.SB = N')([a-zA-Z0-9]{1,3})(')", RegexOptions.Compiled);
        private static readonly Regex SqlQueryLeistungenSbRegex = new Regex(@"(LeistungSB\.SB = N')([a-zA-Z0-9]{1,3})(')", RegexOptions.Compiled);
        private static readonly Regex SqlQueryAktenRaRegex = new Regex(@"(Akten\.RA = N')([a-zA-Z0-9]{1,3})(')", RegexOptions.Compiled);
        private static readonly Regex SqlQueryAktenSbRegex = new Regex(@"(Akten\.SB = N')([a-zA-Z0-9]{1,3})(')", RegexOptions.Compiled);

        /// <summary>
        /// Process-wide switch read only by GetDokumenteFromFilter; a change affects every later
        /// call from any thread.
        /// </summary>
        public static bool UseDmsView { get; set; }

        [ConvertToExpression]
        public static IQueryable<IAkt> GetAktenFromFilter(this IDatenContext context, string? filterXml, string currentSb)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            string? sql = null;
            string? ra = null;
            string? sb = null;

            if (!String.IsNullOrEmpty(filterXml))
            {
                // A non-empty filterXml must be well-formed XML, or XElement.Parse throws; here RA
                // and SB are read from the root element only.
                var filterNode = XElement.Parse(filterXml);
                sql = filterNode.Attribute("WhereSql")?.Value;
                ra = filterNode.Attribute("RA")?.Value;
                sb = filterNode.Attribute("SB")?.Value;
            }

            // Without WhereSql the whole Akten set is returned and any RA/SB markers are ignored.
            if (String.IsNullOrEmpty(sql))
            {
                return context.Akten;
            }

            // The marker test ignores case; any other RA value leaves the Akten.RA code in
            // WhereSql as written.
            if (!String.IsNullOrWhiteSpace(ra) && ra.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                // Here the substitution runs before FormatSql, so the inserted value is also
                // brace-escaped.
                sql = SqlQueryAktenRaRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            if (!String.IsNullOrWhiteSpace(sb) && sb.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenSbRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            sql = FormatSql(sql);

            // WhereSql is appended unchanged apart from the rewrites above, so it must be a
            // complete condition over Akten columns.
            return context.Akten.FromSqlRaw($"SELECT * FROM Akten WHERE " + sql);
        }

        [ConvertToExpression]
        public static IQueryable<ITermin> GetTermineFromFilter(this IDatenContext context, string? filterXml, string currentSb)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            string? sql = null;
            string? sb = null;
            string? akteRa = null;
            string? akteSb = null;

            if (!String.IsNullOrEmpty(filterXml))
            {
                var filterNode = XElement.Parse(filterXml);
                sql = filterNode.Attribute("WhereSql")?.Value;
                sb = filterNode.Attribute("SB")?.Value;

                // RA and SB for the linked Akte come from an AktenFilter child; the root's own SB
                // targets Termin.SB.
                var akteFilterNode = filterNode.Element("AktenFilter");
                if (akteFilterNode != null)
                {
                    akteRa = akteFilterNode.Attribute("RA")?.Value;
                    akteSb = akteFilterNode.Attribute("SB")?.Value;
                }
            }

            if (String.IsNullOrEmpty(sql))
            {
                return context.Termine;
            }

            // Tested on the raw WhereSql before any substitution, as a case-insensitive substring
            // match.
            if (sql.Contains("FROM Betreibungen", StringComparison.OrdinalIgnoreCase))
            {
                // Do not include Betreibungen.
                throw new InvalidOperationException(Localizer.Localize("Das Laden von Betreibungen als Termine wird nicht unterstützt."));
            }

            if (!String.IsNullOrWhiteSpace(sb) && sb.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryTerminSbRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            sql = FormatSql(sql);

            string sqlJoinTable = "SELECT Termin.* FROM Termin";

            // Akten is joined only when WhereSql mentions Akten anywhere, ignoring case, so
            // filters over Termin alone query one table; the Akten marker replacements below don't
            // affect this test.
            if (sql.Contains("Akten", StringComparison.OrdinalIgnoreCase))
            {
                sqlJoinTable += " LEFT JOIN Akten ON Termin.Anr=Akten.Anr";
            }

            // These replacements run after FormatSql, so currentSb is inserted without brace
            // escaping.
            if (!String.IsNullOrWhiteSpace(akteRa) && akteRa.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenRaRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            if (!String.IsNullOrWhiteSpace(akteSb) && akteSb.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenSbRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            return context.Termine.FromSqlRaw(sqlJoinTable + " WHERE " + sql);          

        }

        [ConvertToExpression]
        public static IQueryable<IDokument> GetDokumenteFromFilter(this IDatenContext context, string? filterXml, string currentSb)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            string? sql = null;
            string? akteRa = null;
            string? akteSb = null;

            if (!String.IsNullOrEmpty(filterXml))
            {
                var filterNode = XElement.Parse(filterXml);
                sql = filterNode.Attribute("WhereSql")?.Value;

                var akteFilterNode = filterNode.Element("AktenFilter");
                if (akteFilterNode != null)
                {
                    akteRa = akteFilterNode.Attribute("RA")?.Value;
                    akteSb = akteFilterNode.Attribute("SB")?.Value;
                }
            }

            if (String.IsNullOrEmpty(sql))
            {
                return context.Dokumente;
            }

            sql = FormatSql(sql);

            string sqlJoinTable = "SELECT Dokument.* FROM Dokument";
            // Akten is joined unconditionally here, unlike for Termine and Leistungen.
            sqlJoinTable += " LEFT JOIN Akten ON Dokument.Anr = Akten.Anr";

            // Any DMSElement mention, including inside a longer name, adds one DMS join;
            // UseDmsView picks DMSElementCombinedPath instead of DMSElement, so WhereSql must
            // refer to whichever table gets joined.
            if (sql.Contains("DMSElement", StringComparison.OrdinalIgnoreCase))
            {
                if (UseDmsView)
                {
                    sqlJoinTable += " LEFT JOIN DMSElementCombinedPath ON Dokument.DMSElement = DMSElementCombinedPath.Id";
                }
                else
                {
                    sqlJoinTable += " LEFT JOIN DMSElement ON Dokument.DMSElement = DMSElement.Id";
                }
            }

            if (!String.IsNullOrWhiteSpace(akteRa) && akteRa.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenRaRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            if (!String.IsNullOrWhiteSpace(akteSb) && akteSb.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenSbRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            return context.Dokumente.FromSqlRaw(sqlJoinTable + " WHERE " + sql);
        }

        [ConvertToExpression]
        public static IQueryable<IPerson> GetPersonenFromFilter(this IDatenContext context, string? filterXml, string currentSb)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            string? sql = null;
            string? raImAkt = null;

            if (!String.IsNullOrEmpty(filterXml))
            {
                var filterNode = XElement.Parse(filterXml);
                sql = filterNode.Attribute("WhereSql")?.Value;
                // RAImAkt is the only marker read here, and it is applied to the Akten.RA pattern.
                raImAkt = filterNode.Attribute("RAImAkt")?.Value;
            }

            if (String.IsNullOrEmpty(sql))
            {
                return context.Personen;
            }

            sql = FormatSql(sql);

            // No Akten join is added for Personen, so this replacement only changes an Akten.RA
            // equality already written in WhereSql.
            if (!String.IsNullOrWhiteSpace(raImAkt) && raImAkt.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenRaRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            return context.Personen.FromSqlRaw("SELECT * FROM Namen WHERE " + sql);
        }

        [ConvertToExpression]
        public static IQueryable<IOffenerPosten> GetOffenePostenFromFilter(this IDatenContext context, string? filterXml, string currentSb)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            string? sql = null;
            string? ra = null;
            string? sb = null;

            if (!String.IsNullOrEmpty(filterXml))
            {
                var filterNode = XElement.Parse(filterXml);
                sql = filterNode.Attribute("WhereSql")?.Value;

                // RA and SB come only from AktenFilter; root-level RA and SB attributes are not
                // read for OffenePosten.
                var akteFilterNode = filterNode.Element("AktenFilter");
                if (akteFilterNode != null)
                {
                    ra = akteFilterNode.Attribute("RA")?.Value;
                    sb = akteFilterNode.Attribute("SB")?.Value;
                }
            }

            if (String.IsNullOrEmpty(sql))
            {
                return context.OffenePosten;
            }

            sql = FormatSql(sql);

            if (!String.IsNullOrWhiteSpace(ra) && ra.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenRaRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            if (!String.IsNullOrWhiteSpace(sb) && sb.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenSbRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            // Akten is joined unconditionally, so WhereSql may refer to Akten columns.
            var resultString = "SELECT OffenePosten.* FROM OffenePosten LEFT JOIN Akten ON OffenePosten.ANr = Akten.ANr";
            return context.OffenePosten.FromSqlRaw(resultString + " WHERE " + sql);
        }

        [ConvertToExpression]
        public static IQueryable<ILeistung> GetLeistungenFromFilter(this IDatenContext context, string? filterXml, string currentSb)
        {
            ArgumentGuard.ThrowIfNull(context, nameof(context));

            string? sql = null;
            string? sb = null;
            string? akteRa = null;
            string? akteSb = null;

            if (!String.IsNullOrEmpty(filterXml))
            {
                var filterNode = XElement.Parse(filterXml);
                sql = filterNode.Attribute("WhereSql")?.Value;
                sb = filterNode.Attribute("SB")?.Value;

                var akteFilterNode = filterNode.Element("AktenFilter");
                if (akteFilterNode != null)
                {
                    akteRa = akteFilterNode.Attribute("RA")?.Value;
                    akteSb = akteFilterNode.Attribute("SB")?.Value;
                }
            }

            if (String.IsNullOrEmpty(sql))
            {
                // The unfiltered result comes from LeistungenOhneVorlagen, while a filtered query
                // reads LeistungenInklusiveVorlagen and then applies ExcludeVorlagen.
                return context.LeistungenOhneVorlagen;
            }

            // The root SB marker targets LeistungSB.SB and is replaced before FormatSql; the
            // AktenFilter markers below are replaced after it.
            if (!String.IsNullOrWhiteSpace(sb) && sb.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryLeistungenSbRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }
            
            sql = FormatSql(sql);
            
            var resultString = "SELECT Leistung.* FROM Leistung";

            // As for Termine, the Akten join depends on a case-insensitive substring test on the
            // formatted WhereSql.
            if (sql.Contains("Akten", StringComparison.OrdinalIgnoreCase))
            {
                resultString += " LEFT JOIN Akten ON Leistung.ANr = Akten.ANr";
            }

            if (!String.IsNullOrWhiteSpace(akteRa) && akteRa.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenRaRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            if (!String.IsNullOrWhiteSpace(akteSb) && akteSb.Equals("#SB#", StringComparison.OrdinalIgnoreCase))
            {
                sql = SqlQueryAktenSbRegex.Replace(sql, $"${{1}}{EscapeSqlValue(currentSb)}${{3}}");
            }

            return context.LeistungenInklusiveVorlagen.FromSqlRaw(resultString + " WHERE " + sql).ExcludeVorlagen();
        }

        /// <summary>
        /// Doubling single quotes keeps the value inside its N'...' literal; doubling $ is needed
        /// because the result becomes part of a Regex replacement pattern, where $ starts a group
        /// reference. A null value gives null, which interpolates as empty and leaves N''.
        /// </summary>
        private static string? EscapeSqlValue(string? value)
        {
            return value?.Replace("'", "''").Replace("$", "$$");
        }

        /// <summary>
        /// Doubles every brace, the composite-format escape, so braces in WhereSql stay literal
        /// characters wherever the text is read as a format string; then rewrites date casts.
        /// </summary>
        private static string FormatSql(string rawSql)
        {
            var sql = rawSql
                .Replace("{", "{{")
                .Replace("}", "}}");

            return FormatDateTimeValues(sql);
        }

        /// <summary>
        /// Replaces day-first date casts with ISO 8601 string literals and drops the CAST:
        /// CAST(N'DD.MM.YYYY' AS DateTime) becomes 'YYYY-MM-DDT00:00:00.000'. Date-only casts are
        /// handled first.
        /// </summary>
        private static string FormatDateTimeValues(string sql)
        {
            sql = DateCastRegex.Replace(sql, (x) =>
            {
                // Offset 7 skips CAST(N' and 10 characters take DD.MM.YYYY; the year is the last
                // four (index 6), month index 3, day index 0.
                var date = x.Value.Substring(7, 10);
                return $"'{date.Substring(date.Length - 4, 4)}-{date.Substring(3, 2)}-{date.Substring(0, 2)}T00:00:00.000'";
            });

            sql = DateTimeCastRegex.Replace(sql, (x) =>
            {
                // 20 characters cover DD.MM.YYYY hh:mm:ss plus the closing quote; hours, minutes
                // and seconds sit at indexes 11, 14 and 17, and milliseconds are always written as
                // 000.
                var date = x.Value.Substring(7, 20);
                return $"'{date.Substring(6, 4)}-{date.Substring(3, 2)}-{date.Substring(0, 2)}T{date.Substring(11, 2)}:{date.Substring(14, 2)}:{date.Substring(17, 2)}.000'";
            });

            return sql;
        }
    }
}
