/*
 * Loads every row of the report output item customization table, ordered by module type and field
 * name, as a DataTable. Returns null instead of querying when the table does not exist in the
 * database.
 */
using System.Text;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Common.Dal;
using Torvoza.Core;

namespace Torvoza.Report.Server.DAL
{
    class ReportOutputItemCustomize
    {
        public static DataTable SelectAll()
        {
            if (!Commons.ExistTable("ReportOutputItemCustomize")) return null;
            Database db = DatabaseService.NewDatabase();
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Clear();
            sbSQL.AppendLine("SELECT A.ModuleType, A.FieldName, A.Caption, A.BeforeFieldName, A.RightID, A.IsRemove");
            sbSQL.AppendLine("FROM ReportOutputItemCustomize A");
            sbSQL.AppendLine("ORDER BY A.ModuleType, A.FieldName");
            DbCommand cmd = db.GetSqlStringCommand(sbSQL.ToString());
            // Only the first table of the result set is returned.
            return db.ExecuteDataSet(cmd).Tables[0];
        }
    }
}
