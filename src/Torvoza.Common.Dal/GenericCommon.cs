/*
 * Converts full-width characters to their half-width forms and leaves all other characters
 * unchanged.
 */
using System.Text;

namespace Torvoza.Common.Dal
{
    public static class GenericCommon
    {
        /// <summary>
        /// 全角字符转半角
        /// </summary>
        public static string ConvertSBCCaseToDBCCase(string text)
        {
            if (string.IsNullOrEmpty(text)) return text;
            StringBuilder sb = new StringBuilder(text.Length);
            foreach (char c in text)
            {
                // U+3000 becomes a plain space; U+FF01 to U+FF5E shift down by 0xFEE0, so 'Ａ'
                // (U+FF21) becomes 'A' (U+0041).
                if (c == '\u3000')
                    sb.Append(' ');
                else if (c >= '\uFF01' && c <= '\uFF5E')
                    sb.Append((char)(c - 0xFEE0));
                else
                    sb.Append(c);
            }
            return sb.ToString();
        }
    }
}
