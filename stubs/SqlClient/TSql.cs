// Part of the SQL Server stand-in: the one place where XmlTool's T-SQL becomes SQLite's SQL.
using System.Text.RegularExpressions;

namespace Microsoft.Data.SqlClient
{
    internal static class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;

        public static string Translate(string sql)
        {
            // N'text' literals are plain strings in SQLite.
            sql = Regex.Replace(sql, @"\bN'", "'");
            // [Schema].[Table] is stored as one table named [Schema.Table].
            sql = Regex.Replace(sql, @"\[(\w+)\]\.\[(\w+)\]", "[$1.$2]");
            // #Temp tables are the connection's own temporary tables.
            sql = Regex.Replace(sql, @"(?<![\w\]])#(\w+)", "[#$1]");
            sql = Regex.Replace(sql, @"CREATE\s+TABLE\s+\[#", "CREATE TEMP TABLE [#", Options);
            // Explicit ids always go into an INTEGER PRIMARY KEY, so IDENTITY_INSERT has nothing to do.
            sql = Regex.Replace(sql, @"SET\s+IDENTITY_INSERT\s+\S+\s+(ON|OFF)\s*;?", string.Empty, Options);
            // RESEED n makes the next generated id n + 1; without n it follows the highest id.
            sql = Regex.Replace(sql, @"DBCC\s+CHECKIDENT\s*\(\s*'\[?([^'\]]+)\]?'\s*,\s*RESEED\s*(?:,\s*(-?\d+)\s*)?\)\s*;?", match =>
            {
                string table = match.Groups[1].Value;
                string seed = match.Groups[2].Success ? match.Groups[2].Value : $"(SELECT IFNULL(MAX(rowid), 0) FROM [{table}])";
                return $"DELETE FROM sqlite_sequence WHERE name = '{table}'; INSERT INTO sqlite_sequence (name, seq) VALUES ('{table}', {seed});";
            }, Options);
            // OUTPUT INSERTED.[Column] before VALUES is SQLite's RETURNING after them.
            sql = Regex.Replace(sql, @"OUTPUT\s+INSERTED\.(\[?\w+\]?)\s+(VALUES\s*\([^;]*\))", "$2 RETURNING $1", Options);
            // DELETE alias FROM table alias [JOIN ...] WHERE ... deletes the alias's rows that the FROM part selects.
            return Regex.Replace(sql, @"^\s*DELETE\s+(\w+)\s+FROM\s+(.*?)\s*;?\s*$", match =>
            {
                string alias = match.Groups[1].Value;
                string from = match.Groups[2].Value;
                string table = Regex.Match(from, $@"(\[[^\]]+\])\s+(?:AS\s+)?{alias}\b", Options).Groups[1].Value;
                return $"DELETE FROM {table} WHERE rowid IN (SELECT {alias}.rowid FROM {from});";
            }, Options);
        }
    }
}
