/*
 * Tests that drive the report engine through ReportHelper the way the host does. Each test builds
 * a StockReport over seeded stock, either through Run or by hand. It then reads the stored result
 * back through paging, totals, column filters or the Excel export, and checks the exact numbers.
 * Report IDs differ per test, so each test owns its own tempdb table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using ClosedXML.Excel;
using Xunit;

namespace Torvoza.Report.Server.Tests
{
    /// <summary>The report engine, through ReportHelper as the host calls it for a report plug-in.</summary>
    [Collection("ERP")]
    public class ReportTests
    {
        /// <summary>
        /// The test assembly's own name, passed where the helpers expect a plug-in dll.
        /// </summary>
        private const string Dll = "Torvoza.Report.Server.Tests";

        // 1x1 PNG
        private static readonly byte[] Png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        /// <summary>
        /// xUnit builds a new instance for every test, so this seeding runs each time. The early
        /// return keeps rows from being inserted twice.
        /// </summary>
        public ReportTests()
        {
            if (Convert.ToInt32(Erp.Scalar("SELECT COUNT(1) FROM Stock WHERE Warehouse_No IN ('W05', 'W06')")) > 0) return;
            // G3's name carries trailing spaces so the result data can be checked for trimming.
            // W05 quantities are G1/01 = 2+3 = 5, G1/02 = 1 and G3/01 = 4, which gives 10 in 3
            // rows, and S3 is zero in every W05 row. W06 holds one row with S1 = 1 and S5 = 6.
            // Only G1 gets a picture.
            Erp.Exec(@"
INSERT INTO Goods (Goods_No, Goods_Name, Size_Class, UnitPrice) VALUES ('G3', '外套   ', 'A', 599)
INSERT INTO Stock (Warehouse_No, Goods_No, ColorID, Long, Stock_Date, S1, S2, S3) VALUES
    ('W05', 'G1', '01', '', '2026-12-01', 2, 3, 0), ('W05', 'G1', '02', '', '2026-12-01', 1, 0, 0), ('W05', 'G3', '01', '', '2026-12-01', 4, 0, 0)
INSERT INTO Stock (Warehouse_No, Goods_No, ColorID, Long, Stock_Date, S1, S5) VALUES ('W06', 'G2', '01', '', '2026-12-01', 1, 6)
INSERT INTO GoodsPicture (Goods_No, Picture) VALUES ('G1', 0x" + Convert.ToHexString(Png) + ")");
        }

        /// <summary>
        /// Loads StockReport under the given ID and fills its tempdb table for one warehouse.
        /// </summary>
        private static ReportBase Run(string id, string warehouse = "W05")
        {
            // Query builds its table with SELECT INTO, which fails if the table already exists, so
            // the old table is dropped first.
            ReportHelper.DropReportData(id);
            var report = (StockReport)ReportHelper.GetReportInstance(id, "", "Tests.StockReport");
            report.Warehouse = warehouse;
            report.Query();
            return report;
        }

        [Fact]
        public void A_report_plugin_loads_by_module_id_and_by_dll_and_class()
        {
            // With an empty dll name the class name alone, "Tests.StockReport", resolves the
            // plug-in, and the module ID becomes the report's ID.
            ReportBase byModule = ReportHelper.GetReportInstance("RptLoad", "", "Tests.StockReport");
            Assert.IsType<StockReport>(byModule);
            Assert.Equal("RptLoad", byModule.ID);
            // With the dll named, both the short and the fully qualified class name are accepted.
            Assert.IsType<StockReport>(ReportHelper.GetReportInstance("RptLoad", Dll, "StockReport"));
            Assert.IsType<StockReport>(ReportHelper.GetReportInstance("RptLoad", Dll, Dll + ".StockReport"));
        }

        [Fact]
        public void Loading_an_unknown_class_or_one_that_is_no_report_throws()
        {
            Assert.Throws<NotFoundReportException>(() => ReportHelper.GetReportInstance("X", "", "Tests.NoSuchReport"));
            Assert.Throws<NotFoundReportException>(() => ReportHelper.GetReportInstance("X", "NoSuchDll", "StockReport"));
            // An existing class that is not a report fails with a different exception than a
            // missing one.
            Assert.Throws<ErrorReportException>(() => ReportHelper.GetReportInstance("X", "", "Tests.ActionTests"));
        }

        [Fact]
        public void Result_data_counts_totals_trims_and_nulls_zeros_and_pages_drop_unused_sizes()
        {
            var report = (StockReport)ReportHelper.GetReportInstance("RptResult", "", "Tests.StockReport");
            report.Warehouse = "W05";
            ReportHelper.DropReportData("RptResult");
            DataSet result = report.Query();
            // Scheme lists the columns but leaves out the internal RowNumber.
            Assert.Equal(new[] { "RecordCount", "TotalData", "SizeClass", "Scheme" }, result.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(3, result.Tables["RecordCount"].Rows[0][0]);
            Assert.Equal(10m, Convert.ToDecimal(result.Tables["TotalData"].Rows[0]["数量"]));
            Assert.Equal("A", result.Tables["SizeClass"].Rows.Cast<DataRow>().Single()[0]);
            Assert.DoesNotContain("RowNumber", result.Tables["Scheme"].Rows.Cast<DataRow>().Select(r => (string)r["ColumnName"]));

            // Page arguments of 0, 0 return every row. Row 0 is G1/01, whose zero S3 comes back as
            // DBNull.
            DataTable all = ReportHelper.GetReportDataByPageIndex(report, "RptResult", 0, 0).Tables[0];
            Assert.Equal(3, all.Rows.Count);
            Assert.Equal("外套", all.Rows[2]["品名"]);
            Assert.Equal(DBNull.Value, all.Rows[0]["S3"]);
            Assert.DoesNotContain("RowNumber", all.Columns.Cast<DataColumn>().Select(c => c.ColumnName));
            Assert.Equal(new[] { "S1", "S2", "S3" }, all.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c.StartsWith("S")));

            // Page 2 with page size 2 holds only the third row, G3.
            DataTable page = ReportHelper.GetReportDataByPageIndex(report, "RptResult", 2, 2).Tables[0];
            Assert.Equal("G3", page.Rows.Cast<DataRow>().Single()["货号"]);
            // The expected 4 is G3's quantity alone.
            Assert.Equal(4m, Convert.ToDecimal(ReportHelper.GetTotalData("RptResult", report.ExcludeSummaryField, 2, 4).Rows[0]["数量"]));
        }

        [Fact]
        public void Size_columns_stay_up_to_the_largest_size_class_of_the_goods_shown()
        {
            ReportBase report = Run("RptSizes", "W06");
            DataTable all = ReportHelper.GetReportDataByPageIndex(report, "RptSizes", 0, 0).Tables[0];
            // G2 has stock in S5, so all columns through S5 stay, even though S2 to S4 are zero.
            Assert.Equal(new[] { "S1", "S2", "S3", "S4", "S5" }, all.Columns.Cast<DataColumn>().Select(c => c.ColumnName).Where(c => c.StartsWith("S")));
            Assert.Equal(6, all.Rows[0]["S5"]);
        }

        [Fact]
        public void Column_filter_gives_distinct_values_a_renumbered_copy_and_drops_tables()
        {
            Run("RptFilter");
            DataTable colors = ReportHelper.GetColumnFilterDistinct(Dll, "RptFilter", "颜色").Tables[0];
            Assert.Equal(new[] { "01", "02" }, colors.Rows.Cast<DataRow>().Select(r => (string)r[0]));

            // The filter keeps G1/01 and G3/01. In the copy they are renumbered 1 and 2, although
            // G3 was row 3 in the source.
            Assert.Equal(2, ReportHelper.GetFilterData(Dll, "RptFilter", "RptFilterCopy", "[颜色] = '01'"));
            DataTable copy = Erp.Query("SELECT RowNumber, 货号 FROM tempdb.dbo.[RptFilterCopy] ORDER BY RowNumber");
            Assert.Equal(new object[] { 1, "G1", 2, "G3" }, copy.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));

            // Dropping the copy must leave the source table in place.
            ReportHelper.DropReportData("RptFilterCopy");
            Assert.Null(Erp.Scalar("SELECT 1 FROM tempdb.sys.tables WHERE name = 'RptFilterCopy'"));
            Assert.NotNull(Erp.Scalar("SELECT 1 FROM tempdb.sys.tables WHERE name = 'RptFilter'"));
        }

        /// <summary>
        /// Builds the export inputs: a title, one header line, and the fields to leave out of the
        /// sheet (here the tag price column).
        /// </summary>
        private static DataSet ExportData()
        {
            var data = new DataSet();
            data.Tables.Add("TitleData").Columns.Add("Title");
            data.Tables["TitleData"].Rows.Add("库存报表");
            data.Tables.Add("HeaderData").Columns.Add("Warehouse");
            data.Tables["HeaderData"].Rows.Add("仓库：W05");
            data.Tables.Add("ExcludeFieldData").Columns.Add("data");
            data.Tables["ExcludeFieldData"].Rows.Add("吊牌价");
            return data;
        }

        [Fact]
        public void Export_writes_title_header_body_and_total_with_pictures_and_calls_the_enhancement()
        {
            Run("RptExport");
            // Clears the value the export enhancement writes, so the later assert can only pass
            // from this call.
            AppDomain.CurrentDomain.SetData("ExportExtend", null);
            string file = ReportHelper.Export("RptExport", "", "", "Tests.StockReport", "ADMIN", ExportData(), "");

            // Only the file name of the returned path is used, and it is resolved under the Data
            // folder.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", Path.GetFileName(file));
            using (var book = new XLWorkbook(path))
            {
                IXLWorksheet sheet = book.Worksheet(1);
                Assert.Equal("库存报表", sheet.Cell(1, 1).GetString());
                Assert.Equal("仓库：W05", sheet.Cell(2, 1).GetString());
                List<string> header = sheet.Row(3).CellsUsed().Select(c => c.GetString()).ToList();
                // 吊牌价 is missing from the header because ExportData excludes it.
                Assert.Equal(new[] { "货号", "品名", "颜色", "数量", "图片", "S1", "S2", "S3" }, header);
                Assert.Equal(new[] { "G1", "G1", "G3" }, Enumerable.Range(4, 3).Select(r => sheet.Cell(r, 1).GetString()));
                // The total row follows the three body rows, and column 4 holds the quantity sum
                // of 10.
                Assert.Equal("合计", sheet.Cell(7, 1).GetString());
                Assert.Equal(10, sheet.Cell(7, 4).GetDouble());
                // Two pictures, one for each of the two G1 rows.
                Assert.Equal(2, sheet.Pictures.Count);
            }
            // Report ID, user and row count, as the enhancement records them.
            Assert.Equal("RptExport/ADMIN/3", AppDomain.CurrentDomain.GetData("ExportExtend"));
        }

        [Fact]
        public void Export_leaves_pictures_out_for_a_user_without_AllowPictureToExcel()
        {
            Run("RptExportNoPicture");
            string file = ReportHelper.Export("RptExportNoPicture", "", "", "Tests.StockReport", "U01", ExportData(), "");
            using (var book = new XLWorkbook(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, file)))
                Assert.Empty(book.Worksheet(1).Pictures);
        }
    }
}
