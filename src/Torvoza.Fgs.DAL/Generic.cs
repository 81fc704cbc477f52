/*
 * Schema checks and a simple lookup on the ERP database: whether a column or a procedure parameter
 * exists, a version test built on these, and reading a row by id.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;

namespace Torvoza.Fgs.DAL
{
    public static class Generic
    {
        /// <summary>
        /// 3.0 版的数据库没有 Accounting.AccountingID
        /// </summary>
        public static bool IsVersion30()
        {
            // Gives true when Accounting has no AccountingID column, which includes the case where
            // the Accounting table does not exist at all.
            return !ExistColumn("Accounting", "AccountingID");
        }

        public static bool ExistColumn(string tableName, string columnName)
        {
            return ExistSysItem("columns", tableName, columnName);
        }

        public static bool ExistProcParam(string procName, string paramName)
        {
            // sys.parameters stores names with their leading @, so paramName must include it, as
            // in "@UserNo".
            return ExistSysItem("parameters", procName, paramName);
        }

        private static bool ExistSysItem(string sysView, string objectName, string name)
        {
            Database db = DatabaseService.NewDatabase();
            // Only "columns" or "parameters" are passed in, so the view name can go into the text;
            // an unknown object makes object_id NULL, no row matches, and the result is false.
            DbCommand cmd = db.GetSqlStringCommand(string.Format("SELECT 1 FROM sys.{0} WHERE object_id = object_id(@ObjectName) AND name = @Name", sysView));
            db.AddInParameter(cmd, "@ObjectName", DbType.String, objectName);
            db.AddInParameter(cmd, "@Name", DbType.String, name);
            return db.ExecuteScalar(cmd) != null;
        }

        /// <summary>
        /// 按编号取表中的栏位
        /// </summary>
        public static DataTable SelectTableDataByID(string tableName, string columns, string idFieldName, string id)
        {
            Database db = DatabaseService.NewDatabase();
            // The table and id column are bracketed while columns go in as given, such as "Name,
            // Price"; only the first result table is returned.
            DbCommand cmd = db.GetSqlStringCommand(string.Format("SELECT {0} FROM [{1}] WHERE [{2}] = @ID", columns, tableName, idFieldName));
            db.AddInParameter(cmd, "@ID", DbType.AnsiString, id);
            return db.ExecuteDataSet(cmd).Tables[0];
        }
    }
}
