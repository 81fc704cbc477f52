/*
 * Runs member (VIP) queries for reports through the Database and DbConnection that the caller
 * assigns to the two properties before any call. The two getter methods each take a new table name
 * and pass it to a stored procedure, together with the member filter and the date range. Each
 * returns that name for the caller to read. The filter method instead deletes rows in place from a
 * table the caller owns, so that only members visible to a given shop remain.
 */
using System;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Data;
using Torvoza.Core;

namespace Torvoza.Report.Server.DAL
{
    /// <summary>
    /// Both properties must be set before any method runs; with either left null, the calls below
    /// fail.
    /// </summary>
    public class VipHelper
    {
        /// <summary>
        /// 数据库
        /// </summary>
        public Microsoft.Practices.EnterpriseLibrary.Data.Database Database { get; set; }

        /// <summary>
        /// 数据库连接
        /// </summary>
        public DbConnection Connection { get; set; }
        /// <summary>
        /// 返回VIP累计消费206
        /// </summary>
        /// <param name="vip">会员</param>
        /// <param name="vipTable">会员数据源</param>
        /// <param name="returnUsable">返回虚拟累计金额</param>
        /// <returns></returns>
        public string GetVipAmount( string vip = "", 
                                    string vipTable = "", 
                                    string startDate = "1900-01-01",  
                                    string endDate = "2100-01-01",               //-- 结束时间
                                    bool returnUsable = false                   //-- 是否返回虚拟累计金额，用于折扣的计算
                                  )
        {
            string dataTable = DatabaseService.NewTempTableName();



            // The default end value acts as a sentinel: whether left at its default or passed
            // explicitly with the same literal, it becomes the server date. startDate gets no such
            // substitution.
            if (endDate == "2100-01-01")
                endDate = Common.GetServerDate();

            DbCommand cmd = Database.GetStoredProcCommand("p_VipGetAmount");

            Database.AddInParameter(cmd, "Vip", DbType.AnsiString, vip);
            Database.AddInParameter(cmd, "VipTable", DbType.AnsiString, vipTable);
            Database.AddInParameter(cmd, "StartDate", DbType.AnsiString, startDate);
            Database.AddInParameter(cmd, "EndDate", DbType.AnsiString, endDate);
            // The flag is sent as Int16 1 or 0 rather than as a Boolean.
            Database.AddInParameter(cmd, "ReturnUsable", DbType.Int16, returnUsable ? 1 : 0);
            Database.AddInParameter(cmd, "DataTable", DbType.AnsiString, dataTable);

            // The command runs on this.Connection, which must already be open because
            // ExecuteNonQuery is called on the command itself; CommandTimeout is in seconds, so
            // this allows 30000 seconds.
            cmd.Connection = this.Connection;
            cmd.CommandTimeout = 30000;
            cmd.ExecuteNonQuery();

            return dataTable;
        }
        /// <summary>
        /// 返回VIP消费积分206
        /// </summary>
        /// <param name="vip">会员</param>
        /// <param name="vipTable">会员数据源</param>
        /// <param name="returnUsable">返回虚拟累计金额</param>
        /// <returns></returns>
        public string GetVipIntegral(string vip = "",
                            string vipTable = "",
                            string startDate = "1900-01-01",
                            string endDate = "2100-01-01",               //-- 结束时间
                            bool returnUsable = false,                   //-- 是否返回虚拟累计金额，用于折扣的计算
                            bool onlyCalcAddIntegral = false,
                            bool isUsabeIntegral = false
                          )
        {
            string dataTable = DatabaseService.NewTempTableName();

            // Same end-date sentinel rule as GetVipAmount.
            if (endDate == "2100-01-01")
                endDate = Common.GetServerDate();

            DbCommand cmd = Database.GetStoredProcCommand("p_VipGetIntegral");

            Database.AddInParameter(cmd, "Vip", DbType.AnsiString, vip);
            Database.AddInParameter(cmd, "VipTable", DbType.AnsiString, vipTable);
            Database.AddInParameter(cmd, "StartDate", DbType.AnsiString, startDate);
            Database.AddInParameter(cmd, "EndDate", DbType.AnsiString, endDate);
            Database.AddInParameter(cmd, "ReturnUsable", DbType.Int16, returnUsable ? 1 : 0);
            // All three flags are mapped to Int16 1 or 0; onlyCalcAddIntegral and isUsabeIntegral
            // are only forwarded to the procedure and not used here.
            Database.AddInParameter(cmd, "OnlyCalcAddIntegral", DbType.Int16, onlyCalcAddIntegral ? 1 : 0);
            Database.AddInParameter(cmd, "IsUsabeIntegral", DbType.Int16, isUsabeIntegral ? 1 : 0);

            Database.AddInParameter(cmd, "DataTable", DbType.AnsiString, dataTable);

            cmd.Connection = this.Connection;
            cmd.CommandTimeout = 30000;
            cmd.ExecuteNonQuery();

            return dataTable;
        }

        /// <summary>
        /// 会员享用营销的过滤
        /// </summary>
        /// <param name="posCurrentShopID"></param>
        /// <param name="vipConditionTable"></param>
        public void ProcessVipCondition(string posCurrentShopID, string vipConditionTable, string posReportVipFilterRule)
        {
            // A blank shop ID returns before any SQL is run, leaving vipConditionTable untouched.
            if (string.IsNullOrWhiteSpace(posCurrentShopID)) return;

            StringBuilder sb = new StringBuilder();

            sb.Clear();
            sb.AppendLine(";WITH cteTemp AS (");
            sb.AppendLine(" SELECT VIP ");
            sb.AppendLine(" FROM CustomerVip A");
            // 1 = 1 lets each rule branch start its condition with And.
            sb.AppendLine(" WHERE 1 = 1 ");
            // Rule 0 keeps members registered to the shop, or to any customer whose VipUseGroup
            // equals the shop's, with NULL groups compared as empty strings. AND binds tighter
            // than OR, so this is (shop match) OR (same group). If the shop has no Customer row,
            // the subquery yields NULL and only direct matches remain.
            if (posReportVipFilterRule == "0")
            {
                sb.AppendLine(" And Customer_ID = @Customer_ID");
                sb.AppendLine("    OR EXISTS( SELECT 1 FROM Customer WHERE Customer_ID = A.Customer_ID AND ISNULL(VipUseGroup,'') = (SELECT TOP 1 ISNULL(VipUseGroup,'') FROM Customer WHERE Customer_ID = @Customer_ID))");
            }
            else if (posReportVipFilterRule == "2")
            {
                // Rule 2 matches on OriginalCustomer instead of Customer_ID.
                sb.AppendLine(" And OriginalCustomer = @Customer_ID");
            }
            else
            {
                // Any other value, including null, falls back to a direct Customer_ID match.
                sb.AppendLine(" And Customer_ID = @Customer_ID");
            }
            
            sb.AppendLine(")");
            // Deletes every row whose VIP the CTE does not return. A row with a NULL VIP never
            // matches and is deleted as well.
            sb.AppendLine("DELETE B FROM  [" + vipConditionTable + "] B");
            sb.AppendLine("WHERE NOT EXISTS (SELECT 1 FROM cteTemp A WHERE A.VIP = B.VIP)");

            DbCommand cmd = Database.GetSqlStringCommand(sb.ToString());

            // The shop ID is bound once as @Customer_ID and used by whichever branch was chosen.
            Database.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, posCurrentShopID);

            cmd.Connection = this.Connection;
            cmd.CommandTimeout = 30000;
            cmd.ExecuteNonQuery();
        }
    }
}
