/*
 * Reads the current date or date-time from the database server with SELECT GETDATE() and returns
 * it as text. The server's clock is used, not the local machine's.
 */
using System;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;

namespace Torvoza.Report.Server.DAL
{
    public static class Common
    {
        public enum DateTimeType {Date, DateTime};
        /// <summary>
        /// 取服务器日期
        /// </summary>
        /// <returns></returns>
        public static string GetServerDate(DateTimeType type)
        {
            // With DateTimeType.Date the time part is dropped by the format; DateTime keeps hours,
            // minutes and seconds in 24-hour form.
            string strDateFormat = "yyyy-MM-dd";
            if (type == DateTimeType.DateTime)
                strDateFormat = "yyyy-MM-dd HH:mm:ss";
            Database db = DatabaseService.NewDatabase();
            // The connection is opened here and closed by the using block once the value has been
            // read.
            using (DbConnection con = db.CreateConnection())
            {
                con.Open();
                DbCommand cmd = db.GetSqlStringCommand("SELECT GETDATE()");
                cmd.Connection = con;
                DateTime dtTemp = Convert.ToDateTime(cmd.ExecuteScalar());
                return dtTemp.ToString(strDateFormat);
            }
        }
        /// <summary>
        /// The parameterless overload returns the date only.
        /// </summary>
        public static string GetServerDate()
        {
            return GetServerDate(DateTimeType.Date);
        }
    }
}
