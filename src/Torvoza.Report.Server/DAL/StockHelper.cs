/*
 * Computes stock figures through stored procedures and builds a per-bill report of where warehouse
 * stock is held. The six stock methods share one pattern: they generate a table name, pass it with
 * the filters to a stored procedure as DataTable, run it on the Connection property and return
 * that name so the caller can read the rows the procedure wrote. The Database and Connection
 * properties must both be set before those six are called. The two GetWarehouseStockOccupy
 * overloads take the database and connection as arguments instead. The void overload fills a
 * caller-named table with one row group per bill type, and the DataSet overload runs it and then
 * totals those rows into a labelled result table for ReportBase.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;
using Torvoza.Eip.DAL.Controls;
using Torvoza.EIP.Business;

namespace Torvoza.Report.Server.DAL
{
    /// <summary>
    /// 通用存储过程调用类
    /// </summary>
    public class StockHelper
    {

        #region "属性集"

        /// <summary>
        /// Builds every command and adds every parameter in the six stock methods; if it is unset,
        /// those methods throw NullReferenceException on first use.
        /// </summary>
        public Database Database { get; set; }

        /// <summary>
        /// Assigned to each command just before it runs; nothing here opens it, so it must already
        /// be open, since ADO.NET throws InvalidOperationException when ExecuteNonQuery is called
        /// on a closed connection.
        /// </summary>
        public DbConnection Connection { get; set; }

        #endregion

        #region 计算库存

        /// <summary>
        /// 根据制定的时间段, 计算出仓库库存
        /// </summary>
        /// <param name="warehouse_No"></param>
        /// <param name="warehouseTable"></param>
        /// <param name="goods_No"></param>
        /// <param name="goodsTable"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public string GetWarehouseStockTable(string warehouse_No = "", string warehouseTable = "", 
            string goods_No = "", string goodsTable = "",  string startDate = "1900-01-01", string endDate = "2100-01-01")
        {
            // The name is made before the call because the procedure receives it as DataTable and
            // writes its output there; the same string is returned, which is the only way the
            // caller learns where the results are.
            string tableName = DatabaseService.NewTempTableName();
            // Only the exact default text is swapped for the server's date, so an omitted endDate
            // means up to the server's current date; any other value, for example "2099-12-31", is
            // sent unchanged, and startDate is never replaced.
            if (endDate == "2100-01-01") endDate = Common.GetServerDate();
            DbCommand dc = this.Database.GetStoredProcCommand("p_ReCalcStockByWarehouse");

            // Each filter can be given as a single code or as the name of a table of codes; the
            // empty-string defaults are sent as empty strings, not as DBNull, and how the
            // procedure treats them is decided inside the procedure.
            this.Database.AddInParameter(dc, "Warehouse_No", DbType.AnsiString, warehouse_No);
            this.Database.AddInParameter(dc, "WarehouseTable", DbType.AnsiString, warehouseTable);
            this.Database.AddInParameter(dc, "Goods_No", DbType.AnsiString, goods_No);
            this.Database.AddInParameter(dc, "GoodsTable", DbType.AnsiString, goodsTable);
            // Dates travel as AnsiString text, not DbType.Date, so their format is whatever the
            // caller or Common.GetServerDate produced.
            this.Database.AddInParameter(dc, "StartDate", DbType.AnsiString, startDate);
            this.Database.AddInParameter(dc, "EndDate", DbType.AnsiString, endDate);
            this.Database.AddInParameter(dc, "DataTable", DbType.AnsiString, tableName);

            // Binding to the shared Connection keeps the output table on the same connection the
            // caller will read it from.
            dc.Connection = this.Connection;
            // CommandTimeout is in seconds, so 3000 allows up to 50 minutes before the call is
            // abandoned.
            dc.CommandTimeout = 3000;

            // The row count returned here is ignored because the results live only in the table; a
            // failure surfaces as an exception, and the command is not disposed.
            dc.ExecuteNonQuery();

            return tableName;
        }

        /// <summary>
        /// 根据制定的时间段, 计算出仓库库存
        /// </summary>
        /// <param name="customer_ID"></param>
        /// <param name="customerTable"></param>
        /// <param name="goods_No"></param>
        /// <param name="goodsTable"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public string GetCustomerStockTable(string customer_ID = "", string customerTable = "",
            string goods_No = "", string goodsTable = "", string startDate = "1900-01-01", string endDate = "2100-01-01")
        {
            // Same flow as GetWarehouseStockTable, keyed by customer instead of warehouse,
            // including the swap of the default end date for the server date.
            string tableName = DatabaseService.NewTempTableName();
            if (endDate == "2100-01-01") endDate = Common.GetServerDate();

            DbCommand dc = this.Database.GetStoredProcCommand("p_ReCalcStockByCustomer");

            this.Database.AddInParameter(dc, "Customer_ID", DbType.AnsiString, customer_ID);
            this.Database.AddInParameter(dc, "CustomerTable", DbType.AnsiString, customerTable);
            this.Database.AddInParameter(dc, "Goods_No", DbType.AnsiString, goods_No);
            this.Database.AddInParameter(dc, "GoodsTable", DbType.AnsiString, goodsTable);
            this.Database.AddInParameter(dc, "StartDate", DbType.AnsiString, startDate);
            this.Database.AddInParameter(dc, "EndDate", DbType.AnsiString, endDate);
            this.Database.AddInParameter(dc, "DataTable", DbType.AnsiString, tableName);

            dc.Connection = this.Connection;
            dc.CommandTimeout = 3000;

            dc.ExecuteNonQuery();

            return tableName;
        }

        /// <summary>
        /// 计算库存, 得到的是可用库存
        /// </summary>
        /// <param name="warehouse_No"></param>
        /// <param name="warehouseTable"></param>
        /// <param name="goods_No"></param>
        /// <param name="goodsTable"></param>
        /// <returns></returns>
        public string GetWarehouseUsableStockTable(string warehouse_No = "", string warehouseTable = "",
            string goods_No = "", string goodsTable = "", bool isTotal = false)
        {
            // Takes no date range, so there is no end-date substitution; isTotal is sent as a real
            // Boolean rather than text.
            string tableName = DatabaseService.NewTempTableName();

            DbCommand dc = this.Database.GetStoredProcCommand("p_GetUsableStock");

            this.Database.AddInParameter(dc, "Warehouse_No", DbType.AnsiString, warehouse_No);
            this.Database.AddInParameter(dc, "WarehouseTable", DbType.AnsiString, warehouseTable);
            this.Database.AddInParameter(dc, "Goods_No", DbType.AnsiString, goods_No);
            this.Database.AddInParameter(dc, "GoodsTable", DbType.AnsiString, goodsTable);
            this.Database.AddInParameter(dc, "IsTotal", DbType.Boolean, isTotal);
            this.Database.AddInParameter(dc, "DataTable", DbType.AnsiString, tableName);

            dc.Connection = this.Connection;
            dc.CommandTimeout = 3000;

            dc.ExecuteNonQuery();

            return tableName;
        }

        /// <summary>
        /// 计算库存, 得到的是可用库存
        /// </summary>
        /// <param name="customer_ID"></param>
        /// <param name="customerTable"></param>
        /// <param name="goods_No"></param>
        /// <param name="goodsTable"></param>
        /// <returns></returns>
        public string GetCustomerUsableStockTable(string customer_ID = "", string customerTable = "",
            string goods_No = "", string goodsTable = "")
        {
            // The customer counterpart of GetWarehouseUsableStockTable; it has no IsTotal
            // parameter, so the procedure's own default for that, if any, applies.
            string tableName = DatabaseService.NewTempTableName();

            DbCommand dc = this.Database.GetStoredProcCommand("p_GetUsableStockByCustomer");

            this.Database.AddInParameter(dc, "Customer_ID", DbType.AnsiString, customer_ID);
            this.Database.AddInParameter(dc, "CustomerTable", DbType.AnsiString, customerTable);
            this.Database.AddInParameter(dc, "Goods_No", DbType.AnsiString, goods_No);
            this.Database.AddInParameter(dc, "GoodsTable", DbType.AnsiString, goodsTable);
            this.Database.AddInParameter(dc, "DataTable", DbType.AnsiString, tableName);

            dc.Connection = this.Connection;
            dc.CommandTimeout = 3000;

            dc.ExecuteNonQuery();

            return tableName;

        }


        /// <summary>
        /// Unlike GetWarehouseStockTable, the default end date is not replaced by the server date
        /// here, so the literal "2100-01-01" reaches p_ReCalcStockByWarehouseForWay when endDate is
        /// omitted.
        /// </summary>
        public string GetWarehouseWayStockTable(string warehouse_No = "", string warehouseTable = "",
             string goods_No = "", string goodsTable = "", string startDate = "1900-01-01", string endDate = "2100-01-01",
            bool isTotal = false, string billDataTable = "")
        {
            string tableName = DatabaseService.NewTempTableName();
            DbCommand dc = this.Database.GetStoredProcCommand("p_ReCalcStockByWarehouseForWay");

            this.Database.AddInParameter(dc, "Warehouse_No", DbType.AnsiString, warehouse_No);
            this.Database.AddInParameter(dc, "WarehouseTable", DbType.AnsiString, warehouseTable);
            this.Database.AddInParameter(dc, "Goods_No", DbType.AnsiString, goods_No);
            this.Database.AddInParameter(dc, "GoodsTable", DbType.AnsiString, goodsTable);
            this.Database.AddInParameter(dc, "StartDate", DbType.AnsiString, startDate);
            this.Database.AddInParameter(dc, "EndDate", DbType.AnsiString, endDate);
            this.Database.AddInParameter(dc, "IsTotal", DbType.Boolean, isTotal);
            this.Database.AddInParameter(dc, "DataTable", DbType.AnsiString, tableName);
            // billDataTable is a second table name chosen by the caller and passed straight
            // through; it is sent as an empty string when omitted.
            this.Database.AddInParameter(dc, "BillDataTable", DbType.AnsiString, billDataTable);

            dc.Connection = this.Connection;
            dc.CommandTimeout = 3000;

            dc.ExecuteNonQuery();

            return tableName;
        }


        /// <summary>
        /// Customer counterpart of GetWarehouseWayStockTable with the same parameters and the same
        /// unreplaced default end date.
        /// </summary>
        public string GetCustomerWayStockTable(string customer_ID = "", string customerTable = "",
            string goods_No = "", string goodsTable = "", string startDate = "1900-01-01", string endDate = "2100-01-01",
            bool isTotal = false, string billDataTable = "")
        {
            string tableName = DatabaseService.NewTempTableName();
            DbCommand dc = this.Database.GetStoredProcCommand("p_ReCalcStockByCustomerForWay");

            this.Database.AddInParameter(dc, "Customer_ID", DbType.AnsiString, customer_ID);
            this.Database.AddInParameter(dc, "CustomerTable", DbType.AnsiString, customerTable);
            this.Database.AddInParameter(dc, "Goods_No", DbType.AnsiString, goods_No);
            this.Database.AddInParameter(dc, "GoodsTable", DbType.AnsiString, goodsTable);
            this.Database.AddInParameter(dc, "StartDate", DbType.AnsiString, startDate);
            this.Database.AddInParameter(dc, "EndDate", DbType.AnsiString, endDate);
            this.Database.AddInParameter(dc, "IsTotal", DbType.Boolean, isTotal);
            this.Database.AddInParameter(dc, "DataTable", DbType.AnsiString, tableName);
            this.Database.AddInParameter(dc, "BillDataTable", DbType.AnsiString, billDataTable);

            dc.Connection = this.Connection;
            dc.CommandTimeout = 3000;

            dc.ExecuteNonQuery();

            return tableName;
        }


        #endregion

        #region 仓库占用明细查询表

        /// <summary>
        /// Runs p_GetUsableStock into a private table, then creates tmpResult empty with a fixed
        /// column layout, then appends one INSERT per bill type. The order matters: every INSERT
        /// reads stockTable and writes tmpResult, so both must exist first. Because tmpResult is
        /// created with SELECT INTO, a table of that name must not already exist on the connection,
        /// or SQL Server rejects the statement.
        /// </summary>
        public void GetWarehouseStockOccupy(Database db, DbConnection conn, string tmpResult,
            DataSet QueryCondition, string ChannelID_No, string Goods_No, string ColorID, string GoodsLong)
        {
            StringBuilder strSql = new StringBuilder();
            // stockTable is never returned or dropped here; it exists only to feed the INSERTs
            // below.
            string stockTable = DatabaseService.NewTempTableName();
            // sizeCount sets how many size columns (S1 to Sn) the generated SQL reads, writes and
            // filters on.
            int sizeCount = ReportBase.SizeCount;

            // Unlike GetWarehouseUsableStockTable, this call sends IsCalcUStockHold = 1 as Int16,
            // sends only one of Warehouse_No or WarehouseTable, and never sends IsTotal.
            using (DbCommand cmd = db.GetStoredProcCommand("p_GetUsableStock"))
            {
                cmd.Connection = conn;
                db.AddInParameter(cmd, "DataTable", DbType.AnsiString, stockTable);
                db.AddInParameter(cmd, "Goods_No", DbType.AnsiString, Goods_No);
                db.AddInParameter(cmd, "IsCalcUStockHold", DbType.Int16, 1);
                // A non-blank ChannelID_No restricts the stock to that one warehouse; otherwise
                // the warehouse set comes from QueryCondition through Warehouse.GetWarehouseTable,
                // which is passed true as its last argument.
                if (!string.IsNullOrWhiteSpace(ChannelID_No))
                {
                    db.AddInParameter(cmd, "Warehouse_No", DbType.AnsiString, ChannelID_No);
                }
                else
                {
                    string warehouseTable = Torvoza.Eip.DAL.Controls.Warehouse.GetWarehouseTable(db, conn, QueryCondition, true);
                    db.AddInParameter(cmd, "WarehouseTable", DbType.AnsiString, warehouseTable);
                }
                // This must finish before any SQL below, because every INSERT selects from
                // stockTable and filters on the BillType values the procedure wrote there.
                cmd.ExecuteNonQuery();
            }

            // The extra conditions are appended to the WHERE of every INSERT. Single quotes are
            // doubled so the value stays one SQL literal, so O'Neil becomes 'O''Neil'. Blank or
            // whitespace-only values add nothing, so all colours and lengths are kept.
            string add = string.Empty;
            if (!string.IsNullOrWhiteSpace(ColorID))
                add += " AND a.ColorID = '" + ColorID.Replace("'", "''") + "'";
            if (!string.IsNullOrWhiteSpace(GoodsLong))
                add += " AND a.Long = '" + GoodsLong.Replace("'", "''") + "'";

            // sizeFieldSumPost is the Quantity column built from the stock table's sizes (alias
            // A.); every insert uses it except the OccupyStockDetail block, which builds its own
            // from the R alias.
            string sizeFieldSumPost = string.Format(", {0} Quantity",
                SizeHelper.GetSizeSumAddField(sizeCount, "A."));

            // sizeFieldPost is the per-size column list that follows Quantity, again read from
            // alias A.
            string sizeFieldPost = string.Format(", {0}",
                SizeHelper.GetSizeSinglSumAsField(sizeCount, "A."));

            // Setting Length to 0 empties the builder so each statement starts fresh; Clear, used
            // further down, does the same.
            strSql.Length = 0;
            // TOP 0 with INTO creates tmpResult with no rows; the FROM tables are joined without a
            // condition only so their column types can be copied, and CAST(NULL AS VARCHAR(n))
            // fixes the types of text columns filled later. The INSERTs below have no column list,
            // so each must supply values in exactly this order: bill type, bill id, date,
            // operator, status, warehouse, name, inbound warehouse, name, customer, name, goods,
            // colour, length, quantity, then the sizes.
            strSql.AppendLine("SELECT TOP 0 CAST(NULL AS VARCHAR(50)) AS BillType, CAST(NULL AS VARCHAR(20)) AS BillID, A.Sorting_Date BillData");
            strSql.AppendLine(", A.Operator, CAST(NULL AS VARCHAR(20)) AS PostedType, A.Warehouse_no AS Ware, CAST(NULL AS VARCHAR(50)) AS WareName");
            strSql.AppendLine(", A.Warehouse_no AS InWare, CAST(NULL AS VARCHAR(50)) AS InWareName, A.Customer_Id AS Cust, CAST(NULL AS VARCHAR(50)) AS CustName");
            strSql.AppendLine(", B.Goods_no, B.ColorId, B.Long ");
            strSql.AppendLine(string.Format("    , CAST(NULL AS INT) AS Quantity, {0} ", SizeHelper.GetSizeFieldWithoutIsNull(sizeCount, "C.")));
            strSql.AppendLine("INTO [" + tmpResult + "]");
            strSql.AppendLine("FROM Sorting A, Barcode B, SortingDetail C");
            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            #region 占用明细查询表

            // Sorting bills: the header comes from Sorting by SortingID. The status is the first
            // label when Posted is 1 and the second otherwise, which includes a NULL Posted when
            // the LEFT JOIN finds no Sorting row.
            strSql.Length = 0;
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '配货占用', A.BillID, R.Sorting_Date, R.Operator");
            // The two empty strings fill the inbound warehouse columns, which do not apply to this
            // bill type.
            strSql.AppendLine(", CASE R.Posted WHEN 1 THEN '已审核' ELSE '未审核' END, A.Warehouse_no, W.Warehouse_na,'','', R.Customer_Id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");
            strSql.AppendLine(sizeFieldSumPost);
            strSql.AppendLine(sizeFieldPost);

            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN Sorting R ON A.BillID = R.SortingID");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = R.Warehouse_no");
            strSql.AppendLine("     LEFT JOIN Customer CT ON CT.Customer_ID = R.Customer_ID");
            // Each block keeps only the stock rows whose BillType matches its bill, so each stock
            // row is read by at most one block.
            strSql.AppendLine("Where A.BillType = 'Sorting' ");
            strSql.AppendLine(add);
            strSql.AppendLine("GROUP BY A.BillID, R.Sorting_Date, R.Operator, R.Posted, A.Warehouse_no, W.Warehouse_na, R.Customer_id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");

            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            // SortDetail bills: the date, operator and customer come from the Sorting header
            // reached through SortDetail, while the warehouse name follows the stock row's
            // warehouse, not the header's.
            strSql.Length = 0;
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '配货占用', A.BillID, S.Sorting_Date, S.Operator");
            strSql.AppendLine(", CASE S.Posted WHEN 1 THEN '已审核' ELSE '未审核' END, A.Warehouse_no, W.Warehouse_na,'','', S.Customer_Id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");
            strSql.AppendLine(sizeFieldSumPost);
            strSql.AppendLine(sizeFieldPost);

            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN SortDetail R ON A.BillID = R.SortingID");
            strSql.AppendLine("     LEFT JOIN Sorting S ON S.SortingID = R.SortingID");
            strSql.AppendLine("     LEFT JOIN Customer CT ON CT.Customer_id = S.Customer_id");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = A.Warehouse_no");
            strSql.AppendLine("Where A.BillType = 'SortDetail' ");
            strSql.AppendLine(add);
            strSql.AppendLine("GROUP BY A.BillID, S.Sorting_Date, S.Operator, S.Posted, A.Warehouse_no, W.Warehouse_na, S.Customer_id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");
            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            // Builds the HAVING clause for the OccupyStockDetail block. With sizeCount = 3 the
            // loop gives " OR SUM(ISNULL(a.S1,0)) <> 0 OR ... a.S3 ...", and Substring(4) removes
            // the leading " OR ", which is four characters. With sizeCount = 0 the string stays
            // empty and no HAVING is added.
            StringBuilder sbFilter = new StringBuilder();
            sbFilter.Clear();

            for (int i = 1; i <= sizeCount; i++)
                sbFilter.Append(string.Format(" OR SUM(ISNULL(a.S{0},0)) <> 0", i));

            string filter = sbFilter.ToString();
            if (!string.IsNullOrWhiteSpace(filter)) filter = filter.Substring(4);

            // Reads the window length in minutes from Options. ISNULL turns a NULL Data into '1',
            // so a setting of '5' gives a 300-second window.
            DbCommand dcCommand = db.GetSqlStringCommand("SELECT CAST(ISNULL(Data, '1') AS INT) OccupyStockInterval FROM Options WHERE Name = 'UpdateOccupyStockInterval'");
            dcCommand.Connection = conn;
            int intMinute = ConvertService.ConvertToInt(db.ExecuteScalar(dcCommand));
            // A zero result, whatever ConvertToInt produced it from, becomes one minute, so the
            // window is never zero seconds.
            if (intMinute == 0) intMinute = 1;
            int intSecond = intMinute * 60;

            // OccupyStockDetail bills: unlike the other blocks, the quantities are summed from the
            // detail rows (alias R), which are matched on bill, warehouse, goods, colour and
            // length. The date and operator come from the Sorting header when it has them, and
            // otherwise from the detail row's InputDate and Operator. The warehouse is taken from
            // R.StockItemNo.
            strSql.Clear();
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '抢货占用', A.BillID, (CASE WHEN ISNULL(S.Sorting_Date, '') != '' THEN S.Sorting_Date ELSE R.InputDate END) Sorting_Date");
            strSql.AppendLine(", (CASE WHEN ISNULL(S.Operator, '') != '' THEN S.Operator ELSE R.Operator END) Operator");
            strSql.AppendLine(", CASE S.Posted WHEN 1 THEN '已审核' ELSE '未审核' END, R.StockItemNo, W.Warehouse_na,'','', S.Customer_Id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");
            strSql.AppendFormat(", {0} Quantity", SizeHelper.GetSizeSumAddField(sizeCount, "r."));
            strSql.AppendFormat(", {0}", SizeHelper.GetSizeSinglSumAsField(sizeCount, "r.")).AppendLine();
            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN OccupyStockDetail R ON A.BillID = R.BillID AND a.Warehouse_No = r.StockItemNo AND A.Goods_No = r.Goods_No AND A.ColorID = r.ColorID AND A.Long = r.Long");
            strSql.AppendLine("     LEFT JOIN Sorting S ON R.BillType = 'Sorting' AND S.SortingID = R.BillID");
            strSql.AppendLine("     LEFT JOIN Customer CT ON CT.Customer_id = S.Customer_id");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = R.StockItemNo");
            strSql.AppendLine("Where A.BillType = 'OccupyStockDetail' ");
            strSql.AppendLine(add);
            // Keeps only rows whose UpdateDateTime falls within intSecond seconds of the server's
            // current time, counted in whole seconds by DATEDIFF.
            strSql.AppendLine(string.Format("    AND DATEDIFF(Second, UpdateDateTime,GetDate()) <= {0} ", intSecond));
            strSql.AppendLine("GROUP BY A.BillID, (CASE WHEN ISNULL(S.Sorting_Date, '') != '' THEN S.Sorting_Date ELSE R.InputDate END), (CASE WHEN ISNULL(S.Operator, '') != '' THEN S.Operator ELSE R.Operator END), S.Posted, R.StockItemNo, W.Warehouse_na, S.Customer_id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");
            // Drops groups where every size sum from the stock table is zero, so a bill with
            // nothing held yields no row.
            if (!string.IsNullOrWhiteSpace(filter)) strSql.AppendLine(" Having " + filter);
            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            // Delivery bills: the header comes from Delivery, and the customer columns are filled
            // from it.
            strSql.Length = 0;
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '未审核出货单占用', A.BillID, R.Delivery_Date, R.Operator");
            strSql.AppendLine(", CASE R.Posted WHEN 1 THEN '已审核' ELSE '未审核' END, A.Warehouse_no, W.Warehouse_na,'','', R.Customer_Id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");
            strSql.AppendLine(sizeFieldSumPost);
            strSql.AppendLine(sizeFieldPost);
            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN Delivery R ON A.BillID = R.DeliveryID");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = A.Warehouse_no");
            strSql.AppendLine("     LEFT JOIN Customer CT ON CT.Customer_ID = R.Customer_ID");
            strSql.AppendLine("Where A.BillType = 'Delivery' ");
            strSql.AppendLine(add);
            strSql.AppendLine("GROUP BY A.BillID, R.Delivery_Date, R.Operator, R.Posted, A.Warehouse_no, W.Warehouse_na, R.Customer_id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");

            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            // ApplyOut bills: the inbound warehouse columns hold TinWarehouse_no and its name from
            // a second Warehouse join, and the customer columns are empty strings.
            strSql.Length = 0;
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '仓库调出通知占用', A.BillID, R.Esti_Date, R.Operator");
            strSql.AppendLine(", CASE R.Posted WHEN 1 THEN '已审核' ELSE '未审核' END, A.Warehouse_no, W.Warehouse_na, R.TinWarehouse_no, WI.Warehouse_Na, '', '', A.Goods_no, A.ColorId, A.Long");
            strSql.AppendLine(sizeFieldSumPost);
            strSql.AppendLine(sizeFieldPost);
            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN ApplyOut R ON A.BillID = R.ApplyOutID");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = A.Warehouse_no");
            strSql.AppendLine("     LEFT JOIN Warehouse WI ON WI.Warehouse_no = R.TinWarehouse_no");
            strSql.AppendLine("Where A.BillType = 'ApplyOut' ");
            strSql.AppendLine(add);
            strSql.AppendLine("GROUP BY A.BillID, R.Esti_Date, R.Operator, R.Posted, A.Warehouse_no, W.Warehouse_na, R.TinWarehouse_no, WI.Warehouse_Na, A.Goods_no, A.ColorId, A.Long");

            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            // WareLoadOut bills are also looked up in Delivery by DeliveryID, so their date,
            // operator, status and customer come from the Delivery table.
            strSql.Length = 0;
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '未审核调出单占用', A.BillID, R.Delivery_Date, R.Operator");
            strSql.AppendLine(", CASE R.Posted WHEN 1 THEN '已审核' ELSE '未审核' END, A.Warehouse_no, W.Warehouse_na,'','', R.Customer_Id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");
            strSql.AppendLine(sizeFieldSumPost);
            strSql.AppendLine(sizeFieldPost);
            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN Delivery R ON A.BillID = R.DeliveryID");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = A.Warehouse_no");
            strSql.AppendLine("     LEFT JOIN Customer CT ON CT.Customer_ID = R.Customer_ID");
            strSql.AppendLine("Where A.BillType = 'WareLoadOut' ");
            strSql.AppendLine(add);
            strSql.AppendLine("GROUP BY A.BillID, R.Delivery_Date, R.Operator, R.Posted, A.Warehouse_no, W.Warehouse_na, R.Customer_id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");

            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            // AppOutDetail bills: the header fields come from ApplyOut, reached through
            // AppOutDetail, with the same inbound warehouse columns as the ApplyOut block.
            strSql.Length = 0;
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '调出通知占用', A.BillID, O.Esti_Date, O.Operator");
            strSql.AppendLine(", CASE O.Posted WHEN 1 THEN '已审核' ELSE '未审核' END, A.Warehouse_no, W.Warehouse_na, O.TinWarehouse_no, WI.Warehouse_na, '', '', A.Goods_no, A.ColorId, A.Long");
            strSql.AppendLine(sizeFieldSumPost);
            strSql.AppendLine(sizeFieldPost);
            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN AppOutDetail R ON A.BillID = R.ApplyOutID");
            strSql.AppendLine("     LEFT JOIN ApplyOut O ON R.ApplyOutID = O.ApplyOutID");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = A.Warehouse_no");
            strSql.AppendLine("     LEFT JOIN Warehouse WI ON WI.Warehouse_no = O.TinWarehouse_no");
            strSql.AppendLine("Where A.BillType = 'AppOutDetail' ");
            strSql.AppendLine(add);
            strSql.AppendLine("GROUP BY A.BillID, O.Esti_Date, O.Operator, O.Posted, A.Warehouse_no, W.Warehouse_na, O.TinWarehouse_no, WI.Warehouse_na, A.Goods_no, A.ColorId, A.Long");

            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            // PuRenotice bills: the header and customer come from PuRenotice.
            strSql.Length = 0;
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '采购退货通知占用', A.BillID, R.Esti_Date, R.Operator");
            strSql.AppendLine(", CASE R.Posted WHEN 1 THEN '已审核' ELSE '未审核' END, A.Warehouse_no, W.Warehouse_na,'','', R.Customer_Id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");
            strSql.AppendLine(sizeFieldSumPost);
            strSql.AppendLine(sizeFieldPost);
            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN PuRenotice R ON A.BillID = R.PuReNoticeid");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = A.Warehouse_no");
            strSql.AppendLine("     LEFT JOIN Customer CT ON CT.Customer_ID = R.Customer_ID");
            strSql.AppendLine("Where A.BillType = 'PuRenotice' ");
            strSql.AppendLine(add);
            strSql.AppendLine("GROUP BY A.BillID, R.Esti_Date, R.Operator, R.Posted, A.Warehouse_no, W.Warehouse_na, R.Customer_id, CT.Abbrev");
            strSql.AppendLine(", A.Goods_no, A.ColorId, A.Long");

            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            // PuReturn bills: no customer is joined, so both customer columns are empty strings.
            strSql.Length = 0;
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '未审核采购退货占用', A.BillID, R.Receipt_Date, R.Operator");
            strSql.AppendLine(", CASE R.Posted WHEN 1 THEN '已审核' ELSE '未审核' END, A.Warehouse_no, W.Warehouse_na,'','', '', '', A.Goods_no, A.ColorId, A.Long");
            strSql.AppendLine(sizeFieldSumPost);
            strSql.AppendLine(sizeFieldPost);
            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN PuReturn R ON A.BillID = R.PuReturnid");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = A.Warehouse_no");
            strSql.AppendLine("Where A.BillType = 'PuReturn' ");
            strSql.AppendLine(add);
            strSql.AppendLine("GROUP BY A.BillID, R.Receipt_Date, R.Operator, R.Posted, A.Warehouse_no, W.Warehouse_na, A.Goods_no, A.ColorId, A.Long");

            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            // KS2_RetailOrder bills: the status is a fixed label rather than one derived from
            // Posted, and the customer columns are empty.
            strSql.Length = 0;
            strSql.AppendLine("INSERT INTO " + tmpResult);
            strSql.AppendLine("SELECT '零售订单占用', A.BillID, R.RetailOrderDate, R.Operator");
            strSql.AppendLine(", '已审核', A.Warehouse_no, W.Warehouse_na,'','', '', '', A.Goods_no, A.ColorId, A.Long");
            strSql.AppendLine(sizeFieldSumPost);
            strSql.AppendLine(sizeFieldPost);
            strSql.AppendLine("FROM [" + stockTable + "] A");
            strSql.AppendLine("     LEFT JOIN KS2_RetailOrder R ON A.BillID = R.RetailOrderID");
            strSql.AppendLine("     LEFT JOIN Warehouse W ON W.Warehouse_no = A.Warehouse_no");
            strSql.AppendLine("Where A.BillType = 'KS2_RetailOrder' ");
            strSql.AppendLine(add);
            strSql.AppendLine("GROUP BY A.BillID, R.RetailOrderDate, R.Operator, A.Warehouse_no, W.Warehouse_na, A.Goods_no, A.ColorId, A.Long");
            DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            #endregion
        }

        #endregion

        #region 仓库占用明细查询

        /// <summary>
        /// Fills tmpResult through the void overload, then totals it into resultTable, whose name
        /// comes from ReportHelper built from ReportBaseID and key. The row count and key are then
        /// passed to rb.GetResultData, which produces the returned DataSet. The same constraints
        /// apply as in that overload: tmpResult must be a new name, and db and conn must be usable.
        /// </summary>
        public DataSet GetWarehouseStockOccupy(ReportBase rb, Database db, DbConnection conn, string key, string tmpResult,
            DataSet QueryCondition, string ReportBaseID, string ChannelID_No, string Goods_No, string ColorID, string GoodsLong)
        {
            StringBuilder strSql = new StringBuilder();
            int sizeCount = ReportBase.SizeCount;
            string resultTable = ReportHelper.GetTempDatabaseTable(ReportHelper.GetID(ReportBaseID, key));

            // This must run first; the SELECT below reads only tmpResult.
            GetWarehouseStockOccupy(db, conn, tmpResult, QueryCondition, ChannelID_No, Goods_No, ColorID, GoodsLong); 
   
            strSql.Clear();
            // IDENTITY(INT, 1, 1) can only be used in a SELECT INTO and numbers the output rows
            // from 1. The Chinese aliases become the report's column headers. Grouping merges rows
            // for the same bill, goods, colour and length, so Quantity is summed again.
            strSql.AppendLine("SELECT IDENTITY(INT, 1, 1) AS RowNumber, A.BillType AS 单据类型, A.BillID AS 单号, A.BillData 制单日期, A.Operator 制单人, R.UserName 制单人名称, A.PostedType 审核状态, A.Ware 仓库编号, A.WareName 仓库名称, A.InWare 调入仓库编号, A.InWareName 调入仓库名称 ");
            strSql.AppendLine(" , A.Cust 客户编号, A.CustName 客户简称, A.Goods_no 货号, G.Goods_Name 品名, A.ColorId 颜色编号, clr.Color 颜色说明, A.Long 内长, SUM(ISNULL(A.Quantity,0)) 数量, " + SizeHelper.GetSizeSinglSumAsField(sizeCount));
            strSql.AppendLine(" INTO " + resultTable + " ");
            strSql.AppendLine(" FROM [" + tmpResult + "] A ");
            strSql.AppendLine("     LEFT JOIN Goods G ON A.Goods_No = G.Goods_No ");
            strSql.AppendLine("     LEFT JOIN vGoodsColor clr ON A.Goods_No=clr.Goods_No AND A.ColorId=clr.ColorId");
            // [Right] is bracketed because RIGHT is a reserved word in T-SQL; it supplies the
            // operator's user name by UserNo.
            strSql.AppendLine("     LEFT JOIN [Right] R ON A.Operator=R.UserNo ");
            strSql.AppendLine("GROUP BY A.BillType, A.BillID, A.BillData, A.Operator, R.UserName, A.PostedType, A.Ware, A.WareName, A.InWare, A.InWareName, A.Cust, A.CustName, A.Goods_no, G.Goods_Name, A.ColorId, clr.Color, A.Long");
            // The return value of ExecuteCommand is taken as the number of rows written to
            // resultTable and passed on to GetResultData with key.
            int intRowCount = DatabaseHelper.ExecuteCommand(db, conn, strSql.ToString());

            return rb.GetResultData(intRowCount, key);
        }

        #endregion


    }
}
