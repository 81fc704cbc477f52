/*
 * Builds Database objects from the connectionStrings entries of an app.config-style XML file,
 * keeping the file's text in static fields until ConfigFile is set again. A named entry supplies
 * the connectionString and the providerName, which DbProviderFactories resolves to a factory. The
 * class also names intermediate tables and creates indexes on them inside a caller's connection
 * and transaction.
 */
using System;
using System.Data.Common;
using System.IO;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Data;

namespace Torvoza.Core
{
    /// <summary>
    /// 数据库服务：按宿主配置文件 (app.config 格式) 中的连接字符串和 Provider 建立数据库
    /// </summary>
    public static class DatabaseService
    {
        /// <summary>
        /// ERP 数据库的连接字符串名称
        /// </summary>
        public const string CONNECTION_NAME = "Torvoza";

        /// <summary>
        /// 报表结果表的连接字符串名称 (未配置时使用 ERP 数据库)
        /// </summary>
        public const string REPORT_CONNECTION_NAME = "TorvozaReport";

        private static string _ConfigFile;
        private static string _ConfigFileText;

        /// <summary>
        /// 宿主配置文件，默认为宿主程序的 .config 文件
        /// </summary>
        public static string ConfigFile
        {
            get
            {
                // The default is the entry assembly's path plus .config, so Host.dll gives
                // Host.dll.config.
                if (_ConfigFile == null)
                    _ConfigFile = Assembly.GetEntryAssembly().Location + ".config";
                return _ConfigFile;
            }
            set
            {
                _ConfigFile = value;
                // Clearing the cached text makes the next GetConfigFileText read the newly set
                // file.
                _ConfigFileText = null;
            }
        }

        public static string GetConfigFileText()
        {
            // The file is read once and reused, so changes made to it after the first read are not
            // seen.
            if (_ConfigFileText == null)
                _ConfigFileText = File.ReadAllText(ConfigFile);
            return _ConfigFileText;
        }

        public static Database NewDatabase()
        {
            return NewDatabase(CONNECTION_NAME);
        }

        /// <summary>
        /// 报表数据库：配置了报表连接时使用该连接，否则为 ERP 数据库
        /// </summary>
        public static Database NewDatabase(bool isReport)
        {
            // The report connection is used only when its connectionString is non-empty; otherwise
            // the ERP connection is used, which throws if it is missing too.
            if (isReport && !string.IsNullOrEmpty(GetConnectionValue(REPORT_CONNECTION_NAME, "connectionString")))
                return NewDatabase(REPORT_CONNECTION_NAME);
            return NewDatabase();
        }

        private static Database NewDatabase(string name)
        {
            string connectionString = GetConnectionValue(name, "connectionString");
            if (string.IsNullOrEmpty(connectionString))
                throw new InvalidOperationException(string.Format("配置文件[{0}]中没有连接字符串[{1}]。", ConfigFile, name));
            // providerName must match a factory registered with DbProviderFactories, such as the
            // one the example host registers at startup.
            DbProviderFactory factory = DbProviderFactories.GetFactory(GetConnectionValue(name, "providerName"));
            return new Database(connectionString, factory);
        }

        private static string GetConnectionValue(string name, string attribute)
        {
            // The name goes inside quotes in the XPath, giving
            // //connectionStrings//add[@name='Torvoza'].
            return CommonService.GetConfigValue(GetConfigFileText(), string.Format("//connectionStrings//add[@name='{0}']", name), attribute);
        }

        /// <summary>
        /// 新的中间表名称
        /// </summary>
        public static string NewTempTableName()
        {
            // Format N gives 32 hex digits without dashes, so every name is 36 characters long.
            return "TMP_" + Guid.NewGuid().ToString("N");
        }

        /// <summary>
        /// 在中间表上建立索引
        /// </summary>
        public static void CreateIndex(Database db, DbConnection conn, DbTransaction trans, string tableName, string columns, string indexName, bool isClustered)
        {
            // The index and table names are bracketed but columns go in as given, so "Goods_No,
            // Size" yields CREATE NONCLUSTERED INDEX [IX] ON [TMP_x] (Goods_No, Size).
            DbCommand cmd = db.GetSqlStringCommand(string.Format("CREATE {0} INDEX [{1}] ON [{2}] ({3})",
                isClustered ? "CLUSTERED" : "NONCLUSTERED", indexName, tableName, columns));
            cmd.Connection = conn;
            cmd.Transaction = trans;
            cmd.ExecuteNonQuery();
        }
    }
}
