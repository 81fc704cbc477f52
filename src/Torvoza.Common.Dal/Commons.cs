/*
 * Static queries against the ERP database, each opening a fresh Database through DatabaseService:
 * whether a table exists, and how many Definition rows belong to the Customer or Goods module.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;

namespace Torvoza.Common.Dal
{
    public static class Commons
    {
        public static bool ExistTable(string tableName)
        {
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = db.GetSqlStringCommand("SELECT 1 FROM sys.tables WHERE object_id = object_id(@TableName)");
            db.AddInParameter(cmd, "@TableName", DbType.AnsiString, tableName);
            // ExecuteScalar gives null when sys.tables has no row, which covers both a missing
            // table and a name object_id cannot resolve, so either case returns false.
            return db.ExecuteScalar(cmd) != null;
        }

        /// <summary>
        /// 渠道使用中的自定义栏位数
        /// </summary>
        public static int getCustomerDefinitionCount(string userNo)
        {
            return GetDefinitionCount("Customer");
        }

        /// <summary>
        /// 货品使用中的自定义栏位数
        /// </summary>
        public static int getGoodsDefinitionCount(string userNo)
        {
            return GetDefinitionCount("Goods");
        }

        private static int GetDefinitionCount(string moduleType)
        {
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = db.GetSqlStringCommand("SELECT COUNT(1) FROM Definition WHERE ModuleType = @ModuleType");
            db.AddInParameter(cmd, "@ModuleType", DbType.AnsiString, moduleType);
            // COUNT always returns exactly one row, so the scalar is the count itself;
            // ConvertToInt maps null to 0.
            return ConvertService.ConvertToInt(db.ExecuteScalar(cmd));
        }
    }
}
