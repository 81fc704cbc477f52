/*
 * Fills one report table in tempdb with stock per goods and colour for a single warehouse. It also
 * supplies the user's goods output items as name/caption rows. Query runs one SELECT INTO whose
 * quantity and size columns come from SizeHelper. It then returns the library's result data for
 * that table.
 */
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;
using Torvoza.EIP.Business;

namespace Torvoza.Report.Server.Tests
{
    /// <summary>
    /// A report plug-in as the host hands them in: stock of one warehouse by goods and colour,
    /// built into the report table in tempdb with the library's helpers.
    /// </summary>
    public class StockReport : ReportBase
    {
        public string Warehouse { get; set; } = "W01";

        /// <summary>
        /// Copies each key/value pair from OutputItemHelper into an OutputItem table with Name and
        /// Caption columns.
        /// </summary>
        public override DataSet GetOutputItem(string userNo)
        {
            var ds = new DataSet();
            DataTable items = ds.Tables.Add("OutputItem");
            items.Columns.Add("Name");
            items.Columns.Add("Caption");
            foreach (var item in new OutputItemHelper(userNo).GetGoodsOutputItem())
                items.Rows.Add(item.Key, item.Value);
            return ds;
        }

        public override DataSet Query()
        {
            Database db = DatabaseService.NewDatabase(true);
            // IDENTITY numbers the rows 1..n in the ORDER BY order, by goods then colour. 数量 adds
            // the size columns up to sizeCount. 图片 starts out as an empty image column.
            string sql = "SELECT IDENTITY(INT, 1, 1) AS RowNumber, A.Goods_No 货号, G.Goods_Name 品名, A.ColorID 颜色, " +
                         SizeHelper.GetSizeSumAddField(sizeCount, "A.") + " 数量, G.UnitPrice 吊牌价, CAST(NULL AS IMAGE) 图片, " +
                         SizeHelper.GetSizeSinglSumAsField(sizeCount, "A.") +
                         " INTO " + ReportHelper.GetTempDatabaseTable(ID) +
                         " FROM Stock A JOIN Goods G ON A.Goods_No = G.Goods_No WHERE A.Warehouse_No = '" + Warehouse + "'" +
                         " GROUP BY A.Goods_No, G.Goods_Name, A.ColorID, G.UnitPrice ORDER BY A.Goods_No, A.ColorID";
            // The target table must not exist yet, so callers drop the report data first.
            DatabaseHelper.ExecuteCommand(db, sql);
            return GetResultData(-1);
        }
    }
}
