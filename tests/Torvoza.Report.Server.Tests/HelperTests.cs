/*
 * Runs the stock, price, VIP, barcode and database helpers against the shared seeded database,
 * passing both a Database and one open connection, the way a report plug-in does. Most helpers
 * return the name of a result table. Rows reads that table back through the same connection with
 * an explicit ORDER BY, so the assertions see a fixed order. Work creates small input tables that
 * act as bills or ranges. Each test adds its own rows with Erp.Exec, and because the database
 * lives for the whole run, some tests delete their keys before inserting them again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;
using Torvoza.Report.Server.DAL;
using Xunit;

namespace Torvoza.Report.Server.Tests
{
    /// <summary>The stock, price, VIP, barcode and database helpers, as a report plug-in calls them.</summary>
    [Collection("ERP")]
    public class HelperTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for every test, so each test gets its own Database and
        /// connection.
        /// </summary>
        private readonly Database db = DatabaseService.NewDatabase();
        private readonly DbConnection conn;

        public HelperTests()
        {
            conn = db.CreateConnection();
            conn.Open();
        }

        public void Dispose()
        {
            conn.Dispose();
        }

        /// <summary>
        /// orderBy is pasted in unchanged, so a comma list such as "Customer_ID, Goods_No" works.
        /// </summary>
        private DataTable Rows(string table, string orderBy)
        {
            DbCommand cmd = db.GetSqlStringCommand("SELECT * FROM [" + table + "] ORDER BY " + orderBy);
            cmd.Connection = conn;
            return db.ExecuteDataSet(cmd).Tables[0];
        }

        /// <summary>
        /// The CREATE and the INSERT go in one batch on the shared connection, and the returned
        /// name is passed to the helpers as a bill or range table.
        /// </summary>
        private string Work(string columns, string values)
        {
            string table = DatabaseService.NewTempTableName();
            DatabaseHelper.ExecuteCommand(db, conn, "CREATE TABLE [" + table + "] (" + columns + ")\nINSERT INTO [" + table + "] VALUES " + values);
            return table;
        }

        [Fact]
        public void Stock_tables_and_the_warehouse_stock_occupancy_report()
        {
            // W07 gets one on-hand row and one in-transit row (IsWay 1), plus an unposted sorting
            // bill for 2 pieces of S1 and two occupancy rows of 1 piece of S2 each. OB2 carries an
            // old input date. The trailing UPDATE changes the BillType of both occupancy rows
            // after they have been inserted.
            Erp.Exec(@"
INSERT INTO Warehouse (Warehouse_No, Warehouse_Na) VALUES ('W07', '七仓')
INSERT INTO Stock (Warehouse_No, Goods_No, ColorID, Long, Stock_Date, IsWay, S1, S2) VALUES
    ('W07', 'G1', '01', '', '2026-12-01', 0, 10, 5), ('W07', 'G1', '01', '', '2026-12-02', 1, 3, 0)
INSERT INTO CustomerStock (Customer_ID, Goods_No, ColorID, Long, Stock_Date, IsWay, S1) VALUES ('C02', 'G1', '01', '', '2026-12-01', 0, 4)
INSERT INTO Sorting (SortingID, Sorting_Date, Operator, Posted, Warehouse_No, Customer_ID) VALUES ('SO1', '2026-12-03', 'U01', 0, 'W07', 'C01')
INSERT INTO SortingDetail (SortingID, Goods_No, ColorID, Long, S1) VALUES ('SO1', 'G1', '01', '', 2)
INSERT INTO OccupyStockDetail (BillID, BillType, StockItemNo, Goods_No, ColorID, Long, InputDate, Operator, UpdateDateTime, S2) VALUES
    ('OB1', 'Sorting', 'W07', 'G1', '01', '', GETDATE(), 'ADMIN', GETDATE(), 1),
    ('OB2', 'Sorting', 'W07', 'G1', '01', '', '2026-01-01', 'ADMIN', '2026-01-01', 1)
UPDATE OccupyStockDetail SET BillType = 'OccupyStockDetail' WHERE BillID IN ('OB1', 'OB2')");
            var stock = new StockHelper { Database = db, Connection = conn };
            Assert.Equal(10, Rows(stock.GetWarehouseStockTable("W07"), "Goods_No").Rows[0]["S1"]);
            Assert.Equal(4, Rows(stock.GetCustomerStockTable("C02"), "Goods_No").Rows[0]["S1"]);
            // The expected S1 of 8 is the 10 on hand less the 2 on sorting bill SO1, and the
            // in-transit 3 is not counted. The expected S2 of 3 is 5 less the two occupancy rows
            // of 1 each.
            DataRow usable = Rows(stock.GetWarehouseUsableStockTable("W07"), "Goods_No").Rows[0];
            Assert.Equal((8, 3), ((int)usable["S1"], (int)usable["S2"]));
            Assert.Equal(4, Rows(stock.GetCustomerUsableStockTable("C02"), "Goods_No").Rows[0]["S1"]);
            Assert.Equal(3, Rows(stock.GetWarehouseWayStockTable("W07"), "Goods_No").Rows[0]["S1"]);
            // C02's only stock row is not in transit, so no rows are expected.
            Assert.Empty(Rows(stock.GetCustomerWayStockTable("C02"), "Goods_No").Rows);

            // The report condition is a DataSet with a FilterData table of FilterID/FilterValue
            // pairs, here restricting the report to warehouse W07.
            var condition = new DataSet();
            DataTable filter = condition.Tables.Add("FilterData");
            filter.Columns.Add("FilterID");
            filter.Columns.Add("FilterValue");
            filter.Rows.Add("Warehouse_No", "W07");
            var report = new StockReport { ID = "RptStockOccupy" };
            // Earlier report data under this ID is dropped so the result holds only this call's
            // rows.
            ReportHelper.DropReportData("RptStockOccupy");
            DataSet result = stock.GetWarehouseStockOccupy(report, db, conn, "", DatabaseService.NewTempTableName(), condition, "RptStockOccupy", "", "G1", "", "");
            // Two rows are expected, OB1 and SO1, and OB2 with its old input date is not listed.
            // Sorted by bill number they come out in that order, with user names looked up from
            // [Right] and the warehouse name from Warehouse.
            Assert.Equal(2, result.Tables["RecordCount"].Rows[0][0]);
            DataTable rows = Rows(ReportHelper.GetID("RptStockOccupy", ""), "单号");
            Assert.Equal(new object[] { "抢货占用", "OB1", "ADMIN", "管理员", "七仓", 1, "配货占用", "SO1", "U01", "张三", "七仓", 2 },
                         rows.Rows.Cast<DataRow>().SelectMany(r => new[] { r["单据类型"], r["单号"], r["制单人"], r["制单人名称"], r["仓库名称"], r["数量"] }));
        }

        [Fact]
        public void Retail_batch_and_cost_prices_over_customer_and_goods_ranges_from_a_bill()
        {
            Erp.Exec(@"
INSERT INTO PriceByBatch (Customer_ID, Goods_No, UnitPrice) VALUES ('C01', 'G1', 150), ('C02', 'G1', 160)
INSERT INTO GoodsCost (Goods_No, CostDate, CostPrice) VALUES ('G1', '2026-11-01', 80), ('G1', '2026-12-05', 85), ('G1', '2026-12-20', 90)");
            // The bill names C02 twice and G1 twice, and the range setters below are expected to
            // reduce these to customers C01/C02 and goods G1/G2.
            string bill = Work("Customer_ID VARCHAR(20), Goods_No VARCHAR(30), ColorID VARCHAR(20)", "('C01', 'G1', '02'), ('C02', 'G2', '01'), ('C02', 'G1', '02')");
            string customers = "", goods = "", colorCustomers = "", colors = "";
            // Both calls fill their ref strings from the bill, and the strings are passed back
            // later as the customer and goods (or goods-color) range arguments.
            PriceHelper.SetCustAndGoodsRangeByBill(db, conn, bill, ref customers, ref goods);
            PriceHelper.SetCustAndGoodsColorRangeByBill(db, conn, bill, ref colorCustomers, ref colors);

            // Every customer is paired with every goods item, including C01/G2, which is not on
            // the bill: 2 × 2 = 4 rows at the Goods.UnitPrice values 199 and 399.
            DataTable retail = Rows(PriceHelper.GetCustomerGoodsRetailPrice(db, conn, customers, goods, true), "Customer_ID, Goods_No");
            Assert.Equal(new object[] { "C01", "G1", 199m, "C01", "G2", 399m, "C02", "G1", 199m, "C02", "G2", 399m },
                         retail.Rows.Cast<DataRow>().SelectMany(r => new[] { r["Customer_ID"], r["Goods_No"], r["UnitPrice"] }));
            Assert.Equal(new[] { "01", "02" }, Rows(PriceHelper.GetCustomerGoodsRetailPriceByColorID(db, conn, colorCustomers, colors, ""), "ColorID")
                         .Rows.Cast<DataRow>().Select(r => (string)r["ColorID"]).Distinct());
            // The count fits 2 customers × (3 sizes of G1 in class A + 5 sizes of G2 in class B) =
            // 16.
            Assert.Equal(16, Rows(PriceHelper.GetCustomerGoodsRetailPriceBySize(db, conn, colorCustomers, colors, "2026-12-10"), "Size").Rows.Count);

            // With a single customer ID, only G1 has a PriceByBatch row, so G2 is absent.
            Assert.Equal(150m, Rows(PriceHelper.GetCustomerGoodsBatchPrice(db, conn, "C01", "", "", goods), "Goods_No").Rows.Cast<DataRow>().Single()["UnitPrice"]);
            DataTable batch = Rows(PriceHelper.GetCustomerGoodsBatchPrice(db, conn, "", customers, "", goods), "Customer_ID");
            Assert.Equal(new object[] { "C01", 150m, "C02", 160m }, batch.Rows.Cast<DataRow>().SelectMany(r => new[] { r["Customer_ID"], r["UnitPrice"] }));
            // The customer range here is a table, and C03 has no batch price row, so only C01
            // comes back.
            batch = Rows(PriceHelper.GetCustomerGoodsBatchPrice(db, conn, "", Work("Customer_ID VARCHAR(20)", "('C03'), ('C01')"), "", goods), "Customer_ID");
            Assert.Equal(new object[] { "C01", 150m }, batch.Rows.Cast<DataRow>().SelectMany(r => new[] { r["Customer_ID"], r["UnitPrice"] }));

            // Of the three cost rows, the one dated on or before the given day is chosen: 85, not
            // the earlier 80 or the later 90.
            Assert.Equal(85m, Rows(PriceHelper.GetCostPrice(db, conn, "", "2026-12-10", goods), "Goods_No").Rows.Cast<DataRow>().Single()["CostPrice"]);
            // At midnight of the day the 85 row is dated, 80 is returned, so that same-day row is
            // not taken.
            Assert.Equal(80m, Rows(PriceHelper.EasyCost_GetCompanyEasyCost(db, conn, "2026-12-05 00:00:00"), "Goods_No").Rows.Cast<DataRow>().Single()["CostPrice"]);
            // Both customers get the same 85 cost.
            DataTable easy = Rows(PriceHelper.EasyCost_GetCustomerOrWarehouseEasyCost(db, conn, customers, "", "2026-12-10"), "Customer_ID");
            Assert.Equal(new object[] { "C01", 85m, "C02", 85m }, easy.Rows.Cast<DataRow>().SelectMany(r => new[] { r["Customer_ID"], r["CostPrice"] }));
        }

        /// <summary>
        /// ProcessVipCondition deletes rows from the VIP table, so the three VIPs are recreated on
        /// every call to give each check the same start. Customer_ID and OriginalCustomer differ
        /// for V01 and V02 on purpose.
        /// </summary>
        private VipHelper Vips(out string table)
        {
            Erp.Exec(@"
DELETE CustomerVip WHERE VIP IN ('V01', 'V02', 'V03')
INSERT INTO CustomerVip (VIP, Name, Customer_ID, OriginalCustomer) VALUES ('V01', '甲', 'C01', 'C03'), ('V02', '乙', 'C03', 'C01'), ('V03', '丙', 'C02', 'C02')");
            table = Work("VIP VARCHAR(30)", "('V01'), ('V02'), ('V03')");
            return new VipHelper { Database = db, Connection = conn };
        }

        /// <summary>
        /// Returns the VIPs still in the table, sorted.
        /// </summary>
        private string[] VipsLeft(string table)
        {
            return Rows(table, "VIP").Rows.Cast<DataRow>().Select(r => (string)r[0]).ToArray();
        }

        [Fact]
        public void Vip_amount_integral_and_the_shop_condition()
        {
            // Within the queried range, R1 has amount 100 and integral +10 and R2 has 50 and −5.
            // R3 falls outside the range.
            Erp.Exec(@"
DELETE Retail WHERE RetailID IN ('R1', 'R2', 'R3')
INSERT INTO Retail (RetailID, VIP, Customer_ID, Retail_Date, Amount, Integral) VALUES
    ('R1', 'V01', 'C01', '2026-12-01', 100, 10), ('R2', 'V01', 'C01', '2026-12-02', 50, -5), ('R3', 'V01', 'C01', '2025-01-01', 70, 7)");
            VipHelper vip = Vips(out string table);
            // 100 + 50 = 150, and R3's 70 is outside the range.
            Assert.Equal(150m, Convert.ToDecimal(Rows(vip.GetVipAmount("V01", "", "2026-12-01", "2026-12-31"), "VIP").Rows[0]["Amount"]));
            // The VIP here comes from the table argument, and the integral is 10 − 5 = 5.
            Assert.Equal(5m, Convert.ToDecimal(Rows(vip.GetVipIntegral("", table, "2026-12-01", "2026-12-31"), "VIP").Rows[0]["Integral"]));
            // Only positive integral counts, so 10.
            Assert.Equal(10m, Convert.ToDecimal(Rows(vip.GetVipIntegral("V01", "", "2026-12-01", "2026-12-31", onlyCalcAddIntegral: true), "VIP").Rows[0]["Integral"]));

            // Rule "1" keeps the VIPs whose Customer_ID is C01, so only V01 remains.
            vip.ProcessVipCondition("C01", table, "1");
            Assert.Equal(new[] { "V01" }, VipsLeft(table));
        }

        [Fact]
        public void Vip_condition_rule_0_takes_the_shops_vip_group_rule_2_the_registering_shop_and_no_shop_nothing()
        {
            VipHelper vip = Vips(out string group);
            // C01 and C02 share group VG1, so V01 and V03 stay and V02 (shop C03, group VG2) is
            // removed.
            vip.ProcessVipCondition("C01", group, "0");
            Assert.Equal(new[] { "V01", "V03" }, VipsLeft(group));

            // Rule "2" matches OriginalCustomer, and only V02 has C01 there.
            Vips(out string registered).ProcessVipCondition("C01", registered, "2");
            Assert.Equal(new[] { "V02" }, VipsLeft(registered));

            // A blank shop code leaves all three rows in place.
            Vips(out string all).ProcessVipCondition(" ", all, "1");
            Assert.Equal(3, VipsLeft(all).Length);
        }

        [Fact]
        public void Barcode_table_adds_barcode_and_national_barcode_by_type()
        {
            // Type 0 is the ordinary barcode and type 1 the national one, and both are for the
            // same goods, color, long and size.
            Erp.Exec("INSERT INTO Barcode (Barcode, Goods_No, ColorID, Long, Size, Type) VALUES ('B100', 'G1', '01', '', 'M', 0), ('GB100', 'G1', '01', '', 'M', 1)");
            string bill = Work("Goods_No VARCHAR(30), ColorID VARCHAR(20), Long VARCHAR(10), Size VARCHAR(20), Quantity INT", "('G1', '01', '', 'M', 2), ('G1', '02', '', 'M', 1)");
            DataTable rows = Rows(Business.GetBarcodeTable(db, conn, bill), "ColorID");
            // Quantity is carried through, and the color 02 row has no barcode, so both barcode
            // columns are DBNull.
            Assert.Equal(new object[] { "01", 2, "B100", "GB100", "02", 1, DBNull.Value, DBNull.Value },
                         rows.Rows.Cast<DataRow>().SelectMany(r => new[] { r["ColorID"], r["Quantity"], r["Barcode"], r["BarcodeGB"] }));
        }

        [Fact]
        public void Barcode_table_without_the_type_column_takes_the_smallest_barcode()
        {
            Erp.Exec("INSERT INTO Barcode (Barcode, Goods_No, ColorID, Long, Size, Type) VALUES ('C200', 'G1', '02', '', 'L', 1), ('A200', 'G1', '02', '', 'L', 0)");
            string bill = Work("Goods_No VARCHAR(30), ColorID VARCHAR(20), Long VARCHAR(10), Size VARCHAR(20)", "('G1', '02', '', 'L')");
            // The column is dropped only after Work, and the finally block adds it back so that
            // later inserts naming Type still work.
            Erp.Exec("ALTER TABLE Barcode DROP COLUMN Type");
            try
            {
                DataTable rows = Rows(Business.GetBarcodeTable(db, conn, bill), "Goods_No");
                // Without the type column the smaller code, A200, wins over C200, and no BarcodeGB
                // column is produced.
                Assert.Equal("A200", rows.Rows[0]["Barcode"]);
                Assert.False(rows.Columns.Contains("BarcodeGB"));
            }
            finally
            {
                Erp.Exec("ALTER TABLE Barcode ADD Type INT");
            }
        }

        [Fact]
        public void Server_date_commands_and_report_sql_helpers()
        {
            Assert.Equal(DateTime.Now.ToString("yyyy-MM-dd"), DAL.Common.GetServerDate());
            Assert.True(DateTime.TryParse(DAL.Common.GetServerDate(DAL.Common.DateTimeType.DateTime), out DateTime now) && now.Date == DateTime.Today);

            string table = Work("Name VARCHAR(20), Qty INT", "('a', 1)");
            // This overload takes no connection.
            Assert.Equal(1, DatabaseHelper.ExecuteCommand(db, "UPDATE [" + table + "] SET Qty = 2"));
            Assert.Equal(1, DatabaseHelper.ExecuteCommand(db, conn, "INSERT INTO [" + table + "] VALUES ('b', 0)"));
            // This deletes row 'a'; its Qty was already changed to 2 by the first update.
            Assert.Equal(1, DatabaseHelper.ExecuteCommand(db, conn, "DELETE [" + table + "] WHERE Name = @Name", new List<DbParameter> { new DbParameter("@Name", DbType.AnsiString, "a") }));
            var query = new Torvoza.Common.QueryManager();
            query.Parameters.Add(new DbParameter("Qty", DbType.Int32, 5));
            Assert.Equal(1, DatabaseHelper.ExecuteCommand(db, conn, "UPDATE [" + table + "] SET Qty = @Qty", query));
            // The update set every remaining row to 5; sorted by Name, row 'b' comes first.
            Assert.Equal(5, Rows(table, "Name").Rows[0]["Qty"]);

            // The text between the # marks is expected in lower case, and "Size" yields an empty
            // string.
            Assert.Equal("s12", ReportBase.GetSizeField("尺码#S12#"));
            Assert.Equal("", ReportBase.GetSizeField("数量#Size#"));
            Assert.Equal("#DpAmount_1#", ReportBase.GetExpressString("DpAmount", "_1"));
            // Each part is followed by CRLF, and an empty part still adds a blank line.
            Assert.Equal("SELECT 1\r\nGROUP BY A\r\n\r\nORDER BY A\r\n", ReportBase.JoinSQL("SELECT 1", "GROUP BY A", "", "ORDER BY A"));
            // Of the two columns in the table, only the INT column Qty is expected.
            Assert.Equal(new[] { "Qty" }, new StockReport { ID = table }.GetUpdateNullFieldList());
        }
    }
}
