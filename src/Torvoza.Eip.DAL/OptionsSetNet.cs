/*
 * Reads one system option's Data value from the Options table by name.
 */
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;

namespace Torvoza.Eip.DAL
{
    public static class OptionsSetNet
    {
        /// <summary>
        /// 系统选项的值，没有时返回空字符串
        /// </summary>
        public static string GetOptionDataByName(string name)
        {
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = db.GetSqlStringCommand("SELECT Data FROM Options WHERE Name = @Name");
            db.AddInParameter(cmd, "@Name", DbType.AnsiString, name);
            // No matching row gives null and a NULL Data gives DBNull, and both become an empty
            // string; with several matches, the first row returned is used.
            return ConvertService.ConvertToString(db.ExecuteScalar(cmd));
        }
    }
}
