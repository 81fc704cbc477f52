// Replacement for Microsoft.Practices.EnterpriseLibrary.Data.Database (Enterprise Library is served by no registry).
// Only the members the library calls, working over any ADO.NET provider factory.
using System;
using System.Data;
using System.Data.Common;

namespace Microsoft.Practices.EnterpriseLibrary.Data
{
    /// <summary>
    /// Enterprise Library's Database is abstract and used through subclasses such as SqlDatabase;
    /// this stub is a concrete class built directly from a connection string and any provider
    /// factory.
    /// </summary>
    public class Database
    {
        private readonly string connectionString;
        private readonly DbProviderFactory factory;

        public Database(string connectionString, DbProviderFactory factory)
        {
            this.connectionString = connectionString;
            this.factory = factory;
        }

        public DbConnection CreateConnection()
        {
            DbConnection conn = factory.CreateConnection();
            conn.ConnectionString = connectionString;
            return conn;
        }

        public DbCommand GetSqlStringCommand(string query)
        {
            return CreateCommand(query, CommandType.Text);
        }

        public DbCommand GetStoredProcCommand(string storedProcedureName)
        {
            return CreateCommand(storedProcedureName, CommandType.StoredProcedure);
        }

        public void AddInParameter(DbCommand command, string name, DbType dbType, object value)
        {
            AddParameter(command, name, dbType, 0, ParameterDirection.Input, value);
        }

        public void AddOutParameter(DbCommand command, string name, DbType dbType, int size)
        {
            AddParameter(command, name, dbType, size, ParameterDirection.Output, DBNull.Value);
        }

        public object GetParameterValue(DbCommand command, string name)
        {
            return command.Parameters[BuildParameterName(name)].Value;
        }

        public DataSet ExecuteDataSet(DbCommand command)
        {
            return Run(command, null, cmd =>
            {
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    return Fill(reader);
                }
            });
        }

        public DataSet ExecuteDataSet(DbCommand command, DbTransaction transaction)
        {
            return Run(command, transaction, cmd =>
            {
                using (DbDataReader reader = cmd.ExecuteReader())
                {
                    return Fill(reader);
                }
            });
        }

        public object ExecuteScalar(DbCommand command)
        {
            return Run(command, null, cmd => cmd.ExecuteScalar());
        }

        public object ExecuteScalar(DbCommand command, DbTransaction transaction)
        {
            return Run(command, transaction, cmd => cmd.ExecuteScalar());
        }

        public int ExecuteNonQuery(DbCommand command)
        {
            return Run(command, null, cmd => cmd.ExecuteNonQuery());
        }

        private DbCommand CreateCommand(string text, CommandType type)
        {
            DbCommand command = factory.CreateCommand();
            command.CommandText = text;
            command.CommandType = type;
            return command;
        }

        private void AddParameter(DbCommand command, string name, DbType dbType, int size, ParameterDirection direction, object value)
        {
            DbParameter parameter = command.CreateParameter();
            parameter.ParameterName = BuildParameterName(name);
            parameter.DbType = dbType;
            parameter.Size = size;
            parameter.Direction = direction;
            parameter.Value = value ?? DBNull.Value;
            command.Parameters.Add(parameter);
        }

        private static string BuildParameterName(string name)
        {
            return name.StartsWith("@") ? name : "@" + name;
        }

        // 有事务时在事务的连接上执行；命令没有连接时自行打开并关闭连接
        private T Run<T>(DbCommand command, DbTransaction transaction, Func<DbCommand, T> action)
        {
            if (transaction != null)
            {
                command.Connection = transaction.Connection;
                command.Transaction = transaction;
                return action(command);
            }
            // Enterprise Library instead opens its own connection for each call made without a
            // transaction and sets it on the command, replacing any connection already there.
            if (command.Connection != null)
                return action(command);
            using (DbConnection conn = CreateConnection())
            {
                conn.Open();
                command.Connection = conn;
                try
                {
                    return action(command);
                }
                finally
                {
                    command.Connection = null;
                }
            }
        }

        private static DataSet Fill(DbDataReader reader)
        {
            DataSet ds = new DataSet();
            do
            {
                DataTable table = ds.Tables.Add(ds.Tables.Count == 0 ? "Table" : "Table" + ds.Tables.Count);
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    string name = reader.GetName(i);
                    for (int n = 1; table.Columns.Contains(name); n++)
                        name = reader.GetName(i) + n;
                    table.Columns.Add(name, reader.GetFieldType(i));
                }
                object[] values = new object[reader.FieldCount];
                while (reader.Read())
                {
                    reader.GetValues(values);
                    table.Rows.Add(values);
                }
            } while (reader.NextResult());
            ds.AcceptChanges();
            return ds;
        }
    }
}
