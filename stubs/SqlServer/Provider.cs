// Stand-in for Microsoft SQL Server with the ERP database, which cannot be had here.
// An ADO.NET provider that the host's configuration names: it keeps the data in a SQLite file
// (Microsoft.Data.Sqlite), makes a new file from the schema script that ships with the library
// (connection string key "Schema"), and answers the way SQL Server answers where the library depends on it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.IO;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class SqlServerStandInFactory : DbProviderFactory
    {
        public const string InvariantName = "Torvoza.SqlServerStandIn";
        public static readonly SqlServerStandInFactory Instance = new SqlServerStandInFactory();

        public override DbConnection CreateConnection() { return new StandInConnection(); }
        public override DbCommand CreateCommand() { return new StandInCommand(); }
        public override DbParameter CreateParameter() { return new StandInParameter(); }
    }

    public sealed class StandInConnection : DbConnection
    {
        private string connectionString = "";
        private string schemaFile;
        internal SqliteConnection Inner;
        internal SqliteTransaction Current;

        public override string ConnectionString
        {
            get { return connectionString; }
            set
            {
                connectionString = value ?? "";
                var builder = new DbConnectionStringBuilder { ConnectionString = connectionString };
                schemaFile = builder.ContainsKey("Schema") ? Resolve(builder["Schema"].ToString()) : null;
                builder.Remove("Schema");
                var sqlite = new SqliteConnectionStringBuilder(builder.ConnectionString);
                if (sqlite.DataSource != ":memory:") sqlite.DataSource = Resolve(sqlite.DataSource);
                // Each set builds a new inner SqliteConnection without closing the old one, even
                // while open; SqlConnection instead throws InvalidOperationException when
                // ConnectionString is changed on an open connection.
                Inner = new SqliteConnection(sqlite.ToString());
            }
        }

        private static string Resolve(string path)
        {
            return Path.IsPathRooted(path) ? path : Path.Combine(AppContext.BaseDirectory, path);
        }

        public override string Database { get { return "main"; } }
        public override string DataSource { get { return Inner.DataSource; } }
        public override string ServerVersion { get { return Inner.ServerVersion; } }
        public override ConnectionState State { get { return Inner.State; } }
        /// <summary>
        /// Does nothing here, and Database always reports "main"; SqlConnection.ChangeDatabase
        /// switches the catalog, and Database then reports the new name.
        /// </summary>
        public override void ChangeDatabase(string databaseName) { }

        public override void Open()
        {
            if (Inner.DataSource != ":memory:") Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(Inner.DataSource)));
            Inner.Open();
            Functions.Register(Inner);
            if (TSql.Execute(this, "SELECT COUNT(1) FROM sqlite_master", null).Results[0].Rows[0][0].Equals(0))
            {
                Functions.Exec(Inner, "PRAGMA journal_mode=WAL");
                if (schemaFile != null) TSql.Execute(this, File.ReadAllText(schemaFile), null);
            }
        }

        public override void Close() { Current = null; Inner.Close(); }

        /// <summary>
        /// The isolationLevel argument is ignored, and the transaction always reports
        /// ReadCommitted; SqlConnection begins the transaction at the level asked for, and
        /// SqlTransaction reports that level.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            Current = Inner.BeginTransaction(false);
            return new StandInTransaction(this);
        }

        protected override DbCommand CreateDbCommand() { return new StandInCommand { Connection = this }; }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Inner != null) Inner.Dispose();
            base.Dispose(disposing);
        }
    }

    public sealed class StandInTransaction : DbTransaction
    {
        private readonly StandInConnection owner;
        internal StandInTransaction(StandInConnection owner) { this.owner = owner; }
        protected override DbConnection DbConnection { get { return owner; } }
        public override IsolationLevel IsolationLevel { get { return IsolationLevel.ReadCommitted; } }
        public override void Commit() { owner.Current.Commit(); owner.Current = null; }
        /// <summary>
        /// With no pending transaction this returns quietly; SqlTransaction throws
        /// InvalidOperationException when Rollback is called after the transaction has completed.
        /// </summary>
        public override void Rollback() { if (owner.Current != null) owner.Current.Rollback(); owner.Current = null; }
    }

    public sealed class StandInCommand : DbCommand
    {
        private readonly StandInParameterCollection parameters = new StandInParameterCollection();

        public override string CommandText { get; set; }
        /// <summary>
        /// Stored but never read by Run, and it starts at 0; SqlCommand starts at 30 seconds and
        /// stops a command that runs longer.
        /// </summary>
        public override int CommandTimeout { get; set; }
        public override CommandType CommandType { get; set; }
        public override bool DesignTimeVisible { get; set; }
        public override UpdateRowSource UpdatedRowSource { get; set; }
        protected override DbConnection DbConnection { get; set; }
        /// <summary>
        /// Run never reads the transaction set here; SqlCommand throws InvalidOperationException
        /// when its connection has a pending local transaction and Transaction is not set to it.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }
        protected override DbParameterCollection DbParameterCollection { get { return parameters; } }
        protected override DbParameter CreateDbParameter() { return new StandInParameter(); }
        public override void Cancel() { }
        public override void Prepare() { }

        private Batch Run()
        {
            var conn = (StandInConnection)Connection;
            if (conn == null || conn.State != ConnectionState.Open)
                throw new InvalidOperationException("ExecuteNonQuery requires an open and available Connection.");
            if (CommandType == CommandType.StoredProcedure)
                return Procedures.Execute(conn, CommandText, parameters);
            return TSql.Execute(conn, CommandText, parameters);
        }

        public override int ExecuteNonQuery() { return Run().Affected; }

        public override object ExecuteScalar()
        {
            foreach (ResultSet rs in Run().Results)
                return rs.Rows.Count > 0 && rs.Names.Length > 0 ? rs.Rows[0][0] : null;
            return null;
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new BufferedReader(Run());
        }
    }

    /// <summary>What one batch returned: its result sets and the rows it changed (-1 when none).</summary>
    public sealed class Batch
    {
        public readonly List<ResultSet> Results = new List<ResultSet>();
        public int Affected = -1;
        public void Add(int rows) { if (rows >= 0) Affected = Math.Max(Affected, 0) + rows; }
    }

    /// <summary>One result set, with SQL Server type names and values of the matching CLR types.</summary>
    public sealed class ResultSet
    {
        public string[] Names;
        public string[] Declared;   // 建表时使用的类型 (可为空)
        public string[] SqlTypes;
        public Type[] ClrTypes;
        public List<object[]> Raw = new List<object[]>();
        public List<object[]> Rows = new List<object[]>();

        public static ResultSet Read(SqliteDataReader reader, string[] decltypes)
        {
            var rs = new ResultSet();
            int n = reader.FieldCount;
            rs.Names = new string[n];
            rs.Declared = new string[n];
            rs.SqlTypes = new string[n];
            rs.ClrTypes = new Type[n];
            for (int i = 0; i < n; i++) rs.Names[i] = reader.GetName(i);
            while (reader.Read())
            {
                var row = new object[n];
                reader.GetValues(row);
                rs.Raw.Add(row);
            }
            for (int i = 0; i < n; i++)
            {
                string decl = decltypes != null && i < decltypes.Length ? decltypes[i] : null;
                if (!Map(decl, out rs.SqlTypes[i], out rs.ClrTypes[i]))
                {
                    decl = Infer(rs.Raw, i);
                    if (!Map(decl, out rs.SqlTypes[i], out rs.ClrTypes[i]))
                    {
                        rs.SqlTypes[i] = "varchar";
                        rs.ClrTypes[i] = typeof(string);
                    }
                }
                rs.Declared[i] = decl ?? "";
            }
            foreach (object[] raw in rs.Raw)
            {
                var row = new object[n];
                for (int i = 0; i < n; i++) row[i] = Convert(raw[i], rs.ClrTypes[i]);
                rs.Rows.Add(row);
            }
            return rs;
        }

        private static string Infer(List<object[]> rows, int i)
        {
            string type = null;
            foreach (object[] row in rows)
            {
                object v = row[i];
                if (v is long l) { if (type == null || type == "INT") type = l < int.MinValue || l > int.MaxValue ? "BIGINT" : "INT"; }
                else if (v is double) return "FLOAT";
                else if (v is string) return "VARCHAR";
                else if (v is byte[]) return "VARBINARY";
            }
            return type;
        }

        private static bool Map(string decl, out string sqlType, out Type clr)
        {
            sqlType = null;
            clr = null;
            if (string.IsNullOrWhiteSpace(decl)) return false;
            string u = decl.ToUpperInvariant();
            int p = u.IndexOf('(');
            if (p >= 0) u = u.Substring(0, p);
            u = u.Trim();
            sqlType = u.ToLowerInvariant();
            if (u.Contains("CHAR") || u == "TEXT" || u == "NTEXT" || u == "UNIQUEIDENTIFIER") clr = typeof(string);
            else if (u == "BIT") clr = typeof(bool);
            else if (u == "BIGINT") clr = typeof(long);
            else if (u == "INT" || u == "INTEGER" || u == "SMALLINT" || u == "TINYINT") { clr = typeof(int); if (u == "INTEGER") sqlType = "int"; }
            else if (u == "DECIMAL" || u == "NUMERIC" || u == "MONEY" || u == "SMALLMONEY") clr = typeof(decimal);
            else if (u == "FLOAT" || u == "REAL" || u == "DOUBLE") { clr = typeof(double); sqlType = "float"; }
            else if (u.StartsWith("DATE") || u == "SMALLDATETIME") clr = typeof(DateTime);
            else if (u == "IMAGE" || u.Contains("BINARY") || u == "BLOB") clr = typeof(byte[]);
            else { sqlType = null; return false; }
            return true;
        }

        private static object Convert(object v, Type clr)
        {
            if (v == null || v is DBNull) return DBNull.Value;
            try
            {
                if (clr == typeof(string)) return System.Convert.ToString(v, CultureInfo.InvariantCulture);
                if (clr == typeof(bool)) return v is string s ? s == "1" || s.Equals("true", StringComparison.OrdinalIgnoreCase) : System.Convert.ToInt64(v) != 0;
                if (clr == typeof(DateTime)) return v is string d ? DateTime.Parse(d, CultureInfo.InvariantCulture) : System.Convert.ToDateTime(v);
                if (clr == typeof(byte[])) return v as byte[] ?? System.Text.Encoding.UTF8.GetBytes(v.ToString());
                return System.Convert.ChangeType(v, clr, CultureInfo.InvariantCulture);
            }
            catch (FormatException)
            {
                return DBNull.Value;
            }
        }
    }

    /// <summary>A reader over result sets that were read whole.</summary>
    public sealed class BufferedReader : DbDataReader
    {
        private readonly Batch batch;
        private int set;
        private int row = -1;
        private bool closed;

        public BufferedReader(Batch batch) { this.batch = batch; }

        private ResultSet Current { get { return set < batch.Results.Count ? batch.Results[set] : null; } }
        private object[] Row { get { return Current.Rows[row]; } }

        public override int FieldCount { get { return Current == null ? 0 : Current.Names.Length; } }
        public override bool HasRows { get { return Current != null && Current.Rows.Count > 0; } }
        public override bool IsClosed { get { return closed; } }
        public override int RecordsAffected { get { return batch.Affected; } }
        public override int Depth { get { return 0; } }
        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override void Close() { closed = true; }

        /// <summary>
        /// Still reads after Close, because Close only sets a flag; SqlDataReader throws
        /// InvalidOperationException when Read is called on a closed reader.
        /// </summary>
        public override bool Read() { return Current != null && ++row < Current.Rows.Count; }
        public override bool NextResult() { row = -1; return ++set < batch.Results.Count; }

        public override string GetName(int ordinal) { return Current.Names[ordinal]; }
        public override string GetDataTypeName(int ordinal) { return Current.SqlTypes[ordinal]; }
        public override Type GetFieldType(int ordinal) { return Current.ClrTypes[ordinal]; }
        public override int GetOrdinal(string name)
        {
            for (int i = 0; i < FieldCount; i++)
                if (string.Equals(Current.Names[i], name, StringComparison.OrdinalIgnoreCase)) return i;
            throw new IndexOutOfRangeException(name);
        }
        public override object GetValue(int ordinal) { return Row[ordinal]; }
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            Array.Copy(Row, values, n);
            return n;
        }
        public override bool IsDBNull(int ordinal) { return Row[ordinal] is DBNull; }
        public override bool GetBoolean(int ordinal) { return (bool)Row[ordinal]; }
        /// <summary>
        /// The typed getters convert with System.Convert, so GetInt32 reads a long or a decimal
        /// column too, and a DBNull gives InvalidCastException; SqlDataReader throws
        /// InvalidCastException unless the column already has the asked-for type, and
        /// SqlNullValueException on a null.
        /// </summary>
        public override byte GetByte(int ordinal) { return System.Convert.ToByte(Row[ordinal]); }
        public override char GetChar(int ordinal) { return System.Convert.ToChar(Row[ordinal]); }
        public override DateTime GetDateTime(int ordinal) { return System.Convert.ToDateTime(Row[ordinal]); }
        public override decimal GetDecimal(int ordinal) { return System.Convert.ToDecimal(Row[ordinal]); }
        public override double GetDouble(int ordinal) { return System.Convert.ToDouble(Row[ordinal]); }
        public override float GetFloat(int ordinal) { return System.Convert.ToSingle(Row[ordinal]); }
        public override Guid GetGuid(int ordinal) { return Guid.Parse(Row[ordinal].ToString()); }
        public override short GetInt16(int ordinal) { return System.Convert.ToInt16(Row[ordinal]); }
        public override int GetInt32(int ordinal) { return System.Convert.ToInt32(Row[ordinal]); }
        public override long GetInt64(int ordinal) { return System.Convert.ToInt64(Row[ordinal]); }
        public override string GetString(int ordinal) { return (string)Row[ordinal]; }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            byte[] data = (byte[])Row[ordinal];
            if (buffer == null) return data.Length;
            int n = (int)Math.Min(length, data.Length - dataOffset);
            Array.Copy(data, dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            string s = (string)Row[ordinal];
            if (buffer == null) return s.Length;
            int n = (int)Math.Min(length, s.Length - dataOffset);
            s.CopyTo((int)dataOffset, buffer, bufferOffset, n);
            return n;
        }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }

        /// <summary>
        /// Holds only five columns, with AllowDBNull always true; SqlDataReader's schema table has
        /// many more columns and reports each column's real nullability.
        /// </summary>
        public override DataTable GetSchemaTable()
        {
            var schema = new DataTable("SchemaTable");
            schema.Columns.Add("ColumnName", typeof(string));
            schema.Columns.Add("ColumnOrdinal", typeof(int));
            schema.Columns.Add("DataType", typeof(Type));
            schema.Columns.Add("DataTypeName", typeof(string));
            schema.Columns.Add("AllowDBNull", typeof(bool));
            for (int i = 0; i < FieldCount; i++)
                schema.Rows.Add(Current.Names[i], i, Current.ClrTypes[i], Current.SqlTypes[i], true);
            return schema;
        }
    }
}
