/*
 * Runs non-query SQL text through an Enterprise Library Database and returns the affected-row
 * count. DbParameter carries a name, type and value, which the list overload adds as input
 * parameters; the QueryManager overload lets that object bind its own parameters instead.
 * Overloads that take a DbConnection use the caller's connection, which must already be open. The
 * two-argument overload opens and disposes its own connection.
 */
using System.Collections.Generic;
using Torvoza.Core;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Report.Server
{
    public class DbParameter
    {
        public string ParaName { get; set; }

        public System.Data.DbType DbType { get; set; }

        public object Value { get; set; }
        
        public DbParameter()
        { }

        public DbParameter(string paraName, System.Data.DbType dbType, object value)
        {
            this.ParaName = paraName;
            this.DbType = dbType;
            this.Value = value;
        }
    }

    public static class DatabaseHelper
    {
        public const int SQLCOMMAND_TIMEOUT = 6000;

        public static int ExecuteCommand( Database db, DbConnection conn, string sql)
        {
            // Only this overload writes the SQL to the debug log before running it.
            LoggingService.Debug(sql);
            DbCommand command = db.GetSqlStringCommand(sql);
            command.Connection = conn;
            // CommandTimeout is measured in seconds, so SQLCOMMAND_TIMEOUT allows 6000 seconds.
            command.CommandTimeout = SQLCOMMAND_TIMEOUT;
            return command.ExecuteNonQuery();
        }

        public static int ExecuteCommand(Database db, string sql)
        {
            // The connection is closed when the using block ends, after ExecuteNonQuery has
            // returned its count.
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                DbCommand command = db.GetSqlStringCommand(sql);
                command.Connection = conn;
                command.CommandTimeout = SQLCOMMAND_TIMEOUT;
                return command.ExecuteNonQuery();
            }
        }

        public static int ExecuteCommand(Database db, DbConnection conn, string sql, List<DbParameter> paras)
        {           
            DbCommand command = db.GetSqlStringCommand(sql);
            command.Connection = conn;
            command.CommandTimeout = SQLCOMMAND_TIMEOUT;
            // Each entry becomes an input parameter, in list order. A null list makes foreach
            // throw before the command runs.
            foreach (DbParameter p in paras)
            {
                db.AddInParameter(command, p.ParaName, p.DbType, p.Value);
            }
            return command.ExecuteNonQuery();
        }

        public static int ExecuteCommand(Database db, DbConnection conn, string sql, Torvoza.Common.QueryManager queryManager)
        {
            DbCommand command = db.GetSqlStringCommand(sql);
            command.Connection = conn;
            command.CommandTimeout = SQLCOMMAND_TIMEOUT; 
            // Parameter binding is handed to queryManager, which adds its parameters to the
            // command before it executes.
            queryManager.SetParameter(command);
            return command.ExecuteNonQuery();
        }
    }
}
