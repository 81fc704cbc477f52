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
            return !ExistColumn("Accounting", "AccountingID");
        }

        public static bool ExistColumn(string tableName, string columnName)
        {
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = db.GetSqlStringCommand("SELECT 1 FROM sys.columns WHERE object_id = object_id(@ObjectName) AND name = @ColumnName");
            db.AddInParameter(cmd, "@ObjectName", DbType.String, tableName);
            db.AddInParameter(cmd, "@ColumnName", DbType.String, columnName);
            return db.ExecuteScalar(cmd) != null;
        }

        public static bool ExistProcParam(string procName, string paramName)
        {
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = db.GetSqlStringCommand("SELECT 1 FROM sys.parameters WHERE object_id = object_id(@ObjectName) AND name = @ParamName");
            db.AddInParameter(cmd, "@ObjectName", DbType.String, procName);
            db.AddInParameter(cmd, "@ParamName", DbType.String, paramName);
            return db.ExecuteScalar(cmd) != null;
        }

        /// <summary>
        /// 按编号取表中的栏位
        /// </summary>
        public static DataTable SelectTableDataByID(string tableName, string columns, string idFieldName, string id)
        {
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = db.GetSqlStringCommand(string.Format("SELECT {0} FROM [{1}] WHERE [{2}] = @ID", columns, tableName, idFieldName));
            db.AddInParameter(cmd, "@ID", DbType.AnsiString, id);
            return db.ExecuteDataSet(cmd).Tables[0];
        }
    }
}
