/*
 * Creates a table of the warehouse numbers selected by a report's filter, using the caller's
 * connection, and returns its name for later joins.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;

namespace Torvoza.Eip.DAL.Controls
{
    public static class Warehouse
    {
        /// <summary>
        /// 报表查询条件选定的仓库 (中间表，栏位 Warehouse_No)
        /// 查询条件 FilterData 中 FilterID 为 Warehouse_No 的 FilterValue，多个仓库以逗号分隔；没有时为全部仓库
        /// </summary>
        /// <param name="includeVirtual">是否包含虚拟仓 (Warehouse.Tag)</param>
        public static string GetWarehouseTable(Database db, DbConnection conn, DataSet queryCondition, bool includeVirtual)
        {
            // A TMP_ name is an ordinary table, not a # temporary table, so it remains after the
            // connection closes.
            string tableName = DatabaseService.NewTempTableName();
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.AppendLine("SELECT Warehouse_No INTO [" + tableName + "]");
            sbSQL.AppendLine("FROM Warehouse");
            sbSQL.AppendLine("WHERE 1 = 1");
            if (!includeVirtual)
                sbSQL.AppendLine("  AND ISNULL(Tag, 0) = 0");
            if (queryCondition != null && queryCondition.Tables.Contains("FilterData"))
            {
                foreach (DataRow row in queryCondition.Tables["FilterData"].Rows)
                {
                    // Each Warehouse_No filter row adds its own IN condition, so several such rows
                    // are combined with AND; an empty value adds nothing.
                    if (ConvertService.ConvertToString(row["FilterID"]).Trim() != "Warehouse_No") continue;
                    string value = ConvertService.ConvertToString(row["FilterValue"]).Trim();
                    if (value.Length > 0)
                        sbSQL.AppendLine("  AND Warehouse_No IN ('" + value.Replace("'", "''").Replace(",", "','") + "')");
                }
            }
            DbCommand cmd = db.GetSqlStringCommand(sbSQL.ToString());
            // conn must already be open, because ExecuteNonQuery runs directly on it.
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            return tableName;
        }
    }
}
