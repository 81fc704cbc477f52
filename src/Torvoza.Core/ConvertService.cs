/*
 * Converts database values to int, string, bool and DateTime, turning null and DBNull into 0, an
 * empty string, false and DateTime.MinValue.
 */
using System;

namespace Torvoza.Core
{
    /// <summary>
    /// 类型转换：null 和 DBNull 转为该类型的空值
    /// </summary>
    public static class ConvertService
    {
        public static int ConvertToInt(object value)
        {
            if (value == null || value is DBNull) return 0;
            int result;
            // Strings are parsed and give 0 when not numeric ("abc" gives 0); other values go
            // through Convert.ToInt32, which rounds halves to even (2.5 gives 2) and throws on
            // overflow.
            if (value is string)
                return int.TryParse((string)value, out result) ? result : 0;
            return Convert.ToInt32(value);
        }

        public static string ConvertToString(object value)
        {
            if (value == null || value is DBNull) return string.Empty;
            return value.ToString();
        }

        public static bool ConvertToBool(object value)
        {
            if (value == null || value is DBNull) return false;
            if (value is bool) return (bool)value;
            string text = value.ToString().Trim();
            // Only "1" and "true" in any case, after trimming, count as true; "yes" or "0" give
            // false.
            return text == "1" || text.Equals("true", StringComparison.OrdinalIgnoreCase);
        }

        public static DateTime ConvertToDateTime(object value)
        {
            if (value == null || value is DBNull) return DateTime.MinValue;
            DateTime result;
            if (value is DateTime) return (DateTime)value;
            // Text is parsed with the current culture, and unparseable text gives
            // DateTime.MinValue.
            return DateTime.TryParse(value.ToString(), out result) ? result : DateTime.MinValue;
        }
    }
}
