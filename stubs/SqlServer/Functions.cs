// Part of the SQL Server stand-in (see Provider.cs): the SQL Server functions the library's SQL calls.
using System;
using System.Globalization;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal static class Functions
    {
        private const string DateFormat = "yyyy-MM-dd HH:mm:ss";

        public static void Register(SqliteConnection conn)
        {
            // Returns text, the lowercased last name part, where SQL Server's OBJECT_ID returns an
            // integer id.
            conn.CreateFunction("object_id", (string name) => ObjectId(name));
            conn.CreateFunction("GETDATE", () => DateTime.Now.ToString(DateFormat, CultureInfo.InvariantCulture), false);
            conn.CreateFunction("CHARINDEX", (string find, string text) => text == null || find == null ? 0 : text.IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1);
            conn.CreateFunction("LEN", (string text) => text?.TrimEnd().Length);
            conn.CreateFunction("DATEDIFF", (string part, string start, string end) => DateDiff(part, start, end));
        }

        public static void Exec(SqliteConnection conn, string sql)
        {
            using (SqliteCommand cmd = conn.CreateCommand())
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
        }

        // tempdb.dbo.[表] / dbo.表 / [表] -> 小写表名
        private static string ObjectId(string name)
        {
            if (name == null) return null;
            string last = name.Substring(name.LastIndexOf('.') + 1);
            return last.Trim('[', ']', '"').ToLowerInvariant();
        }

        private static long? DateDiff(string part, string start, string end)
        {
            if (start == null || end == null) return null;
            DateTime a = DateTime.Parse(start, CultureInfo.InvariantCulture), b = DateTime.Parse(end, CultureInfo.InvariantCulture);
            switch (part.ToLowerInvariant())
            {
                // Seconds, minutes and hours are truncated elapsed time, where SQL Server counts
                // boundaries crossed: 10:59 to 11:00 gives 0 hours here, 1 there.
                case "second": case "ss": case "s": return (long)(b - a).TotalSeconds;
                case "minute": case "mi": case "n": return (long)(b - a).TotalMinutes;
                case "hour": case "hh": return (long)(b - a).TotalHours;
                case "day": case "dd": case "d": return (long)(b.Date - a.Date).TotalDays;
                case "month": case "mm": case "m": return (b.Year - a.Year) * 12 + b.Month - a.Month;
                default: return b.Year - a.Year;
            }
        }
    }
}
