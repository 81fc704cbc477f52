/*
 * Builds SQL fragments over the numbered size columns S1 to Sn, putting the prefix (such as "A.")
 * in front of each column name.
 */
using System.Collections.Generic;

namespace Torvoza.EIP.Business
{
    /// <summary>
    /// 尺码栏位 S1..Sn 的 SQL 片段
    /// </summary>
    public static class SizeHelper
    {
        /// <summary>
        /// SUM(ISNULL(A.S1, 0) + ISNULL(A.S2, 0) + ...)
        /// </summary>
        public static string GetSizeSumAddField(int sizeCount, string prefix)
        {
            List<string> fields = new List<string>();
            for (int i = 1; i <= sizeCount; i++)
                fields.Add(string.Format("ISNULL({0}S{1}, 0)", prefix, i));
            // GetSizeSumAddField(3, "A.") gives SUM(ISNULL(A.S1, 0) + ISNULL(A.S2, 0) +
            // ISNULL(A.S3, 0)), and a count of 0 gives SUM().
            return string.Format("SUM({0})", string.Join(" + ", fields));
        }

        /// <summary>
        /// SUM(ISNULL(A.S1, 0)) AS S1, SUM(ISNULL(A.S2, 0)) AS S2, ...
        /// </summary>
        public static string GetSizeSinglSumAsField(int sizeCount, string prefix = "")
        {
            List<string> fields = new List<string>();
            for (int i = 1; i <= sizeCount; i++)
                fields.Add(string.Format("SUM(ISNULL({0}S{1}, 0)) AS S{1}", prefix, i));
            return string.Join(", ", fields);
        }

        /// <summary>
        /// A.S1, A.S2, ...
        /// </summary>
        public static string GetSizeFieldWithoutIsNull(int sizeCount, string prefix)
        {
            List<string> fields = new List<string>();
            for (int i = 1; i <= sizeCount; i++)
                fields.Add(string.Format("{0}S{1}", prefix, i));
            return string.Join(", ", fields);
        }
    }
}
