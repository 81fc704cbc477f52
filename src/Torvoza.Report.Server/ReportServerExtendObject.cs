/*
 * Extension hook for plugins: ExportExtend receives the report's identifiers, user, data sets,
 * totals, scheme and an extra dictionary, and returns null unless a subclass overrides it.
 */
using System.Collections.Generic;
using System.Data;

namespace Torvoza.Report.Server
{
    /// <summary>
    /// 提供给Plugin，在输出Report再做处理的扩展类
    /// </summary>
    public class ReportServerExtendObject
    {
        public virtual object ExportExtend(string id, string key, string reportDll, string moduleID, string queryTableID, string userNo, DataSet data, DataSet reportData, DataTable totalData, DataTable schemeData, Dictionary<string, object> DictExpand)
        {
            return null;
        }
    }
}
