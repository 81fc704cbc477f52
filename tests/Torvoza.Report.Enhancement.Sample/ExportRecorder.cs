/*
 * Overrides the export hook of ReportServerExtendObject so that each call overwrites the AppDomain
 * data slot ExportExtend with id, user number and the first reportData table's row count, e.g.
 * "R1/u7/12", then returns null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Torvoza.Report.Server;

namespace Torvoza.Report.Enhancement.Sample
{
    /// <summary>Records each ExportExtend call in the AppDomain, where the tests read it.</summary>
    public class ExportRecorder : ReportServerExtendObject
    {
        public override object ExportExtend(string id, string key, string reportDll, string moduleID, string queryTableID, string userNo, DataSet data, DataSet reportData, DataTable totalData, DataTable schemeData, Dictionary<string, object> DictExpand)
        {
            AppDomain.CurrentDomain.SetData("ExportExtend", id + "/" + userNo + "/" + reportData.Tables[0].Rows.Count);
            return null;
        }
    }
}
