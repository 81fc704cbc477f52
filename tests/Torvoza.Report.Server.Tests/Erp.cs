/*
 * Builds one shared database for every test in the ERP collection and gives the tests static
 * helpers to run SQL against it. The constructor registers the provider factory, writes a
 * connection-string file into a new temporary folder, points DatabaseService at that file and then
 * seeds reference rows. Dispose clears the SQLite connection pools and removes the folder. Exec,
 * Query and Scalar get a fresh Database from DatabaseService on each use, so they only work once
 * the constructor has set DatabaseService.ConfigFile. Parallel test runs are turned off for the
 * assembly, so tests that share the seeded rows run one after another.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Reflection;
using Microsoft.Practices.EnterpriseLibrary.Data;
using SqlServerStandIn;
using Torvoza.Core;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Torvoza.Report.Server.Tests
{
    /// <summary>
    /// xUnit builds a single Erp for all classes marked [Collection("ERP")] and disposes it after
    /// the last of them.
    /// </summary>
    [CollectionDefinition("ERP")]
    public class ErpCollection : ICollectionFixture<Erp> { }

    /// <summary>
    /// Does the host's part once for the run: registers the provider, writes the configuration file
    /// and puts the data every test starts from into a new database made from the shipped schema.
    /// </summary>
    public class Erp : IDisposable
    {
        /// <summary>
        /// Holds both the configuration file and the database file, and is removed as a whole in
        /// Dispose.
        /// </summary>
        private readonly string dir;

        public Erp()
        {
            // This must run before any Database is created, because the configuration refers to
            // the provider by this invariant name.
            DbProviderFactories.RegisterFactory(SqlServerStandInFactory.InvariantName, SqlServerStandInFactory.Instance);
            // The "N" format gives 32 hex digits with no dashes, so each run gets a folder of its
            // own.
            dir = Path.Combine(Path.GetTempPath(), "torvoza-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            string config = Path.Combine(dir, "host.config");
            File.WriteAllText(config, "<configuration><connectionStrings><add name=\"Torvoza\" connectionString=\"Data Source=" + dir +
                "/erp.db;Schema=Database/Torvoza.sql\" providerName=\"" + SqlServerStandInFactory.InvariantName + "\" /></connectionStrings></configuration>");
            // This has to be set before the seeding Exec below, because Db reads the connection
            // through DatabaseService.
            DatabaseService.ConfigFile = config;
            // ADMIN is granted every RightList entry through INSERT … SELECT, while U01 gets none,
            // and the right-dependent tests rely on that contrast.
            Exec(@"
INSERT INTO DictSize (Size_Class, FieldName, Size, Posted) VALUES ('A', 'S1', 'S', 1), ('A', 'S2', 'M', 1), ('A', 'S3', 'L', 1),
    ('B', 'S1', '36', 1), ('B', 'S2', '37', 1), ('B', 'S3', '38', 1), ('B', 'S4', '39', 1), ('B', 'S5', '40', 1)
INSERT INTO Goods (Goods_No, Goods_Name, Size_Class, UnitPrice, BuPrice, QiPrice, PuPrice, MaiPrice, DpPrice2)
    VALUES ('G1', '衬衫', 'A', 199, 120, 110, 100, 90, 189), ('G2', '皮鞋', 'B', 399, 250, 240, 230, 220, 379)
INSERT INTO Color (ColorID, Color) VALUES ('01', '黑'), ('02', '白')
INSERT INTO GoodsColor (Goods_No, ColorID) VALUES ('G1', '01'), ('G1', '02'), ('G2', '01')
INSERT INTO [Right] (UserNo, UserName) VALUES ('ADMIN', '管理员'), ('U01', '张三')
INSERT INTO RightList (RightID) VALUES ('AllowPictureToExcel'), ('BillSchemeGoodsPublicAuthority'), ('BrowseDpPrice'), ('BrowseCostPrice'),
    ('BrowseFactCostPrice'), ('ReportShowCustomerOutItem'), ('ReportShowVipOutItem'), ('ReportShowSupplyOutItem'), ('Agoods_Brand')
INSERT INTO UserRight (UserNo, RightID, Audit) SELECT 'ADMIN', RightID, 1 FROM RightList
INSERT INTO Warehouse (Warehouse_No, Warehouse_Na, Tag) VALUES ('W01', '总仓', 0), ('W02', '虚拟仓', 1)
INSERT INTO Customer (Customer_ID, Customer_Na, Abbrev, VipUseGroup) VALUES ('C01', '一店', '一店', 'VG1'), ('C02', '二店', '二店', 'VG1'), ('C03', '三店', '三店', 'VG2')
INSERT INTO Accounting (AccountingID, Accounting_Na) VALUES ('AC1', '总账')");
        }

        public void Dispose()
        {
            // Pooled connections keep the database file open, so the pools are cleared first to
            // let the recursive delete succeed.
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// A new Database is made on every access, so Exec calls NewDatabase twice: once to build
        /// the command and once to run it.
        /// </summary>
        public static Database Db { get { return DatabaseService.NewDatabase(); } }

        public static int Exec(string sql)
        {
            return Db.ExecuteNonQuery(Db.GetSqlStringCommand(sql));
        }

        public static DataTable Query(string sql)
        {
            // Only the first result set is returned.
            return Db.ExecuteDataSet(Db.GetSqlStringCommand(sql)).Tables[0];
        }

        public static object Scalar(string sql)
        {
            return Db.ExecuteScalar(Db.GetSqlStringCommand(sql));
        }

        /// <summary>Clears a static cache of the library, as a restart of the host would.</summary>
        public static void Reset(Type type, string field, object value)
        {
            // GetField returns null for an unknown name, so a misspelt field throws
            // NullReferenceException here.
            type.GetField(field, BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public).SetValue(null, value);
        }
    }
}
