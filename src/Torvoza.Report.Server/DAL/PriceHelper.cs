/*
 * Builds price and cost result tables for reports, using a connection supplied by the caller. Each
 * query method gets a new table name from DatabaseService.NewTempTableName. It passes that name to
 * a stored procedure or SQL statement, along with the names of customer, goods or warehouse scope
 * tables and a date. It then returns the name so the caller can read the rows; none of these
 * methods drop the tables they name. Thin overloads fill in defaults and delegate to one full
 * method per procedure, and the two range helpers at the end derive distinct customer and goods
 * scope tables from a bill table.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Common.Dal;
using Torvoza.Core;
using Torvoza.Fgs.DAL;

namespace Torvoza.Report.Server.DAL
{
    /// <summary>
    /// Holds no state, so all work goes through the db and conn arguments of each call. Every
    /// command is bound to conn and run with ExecuteNonQuery on the command itself, so conn must
    /// already be open.
    /// </summary>
    public static class PriceHelper
    {
        /// <summary>
        /// 计算单据商品零售价
        /// - 不包含按批次销售的商品
        /// </summary>
        public static string GetCustomerGoodsRetailPrice(Database db, DbConnection conn, string customerTable, string goodsTable)
        {
            // Passes an empty date, which the full overload replaces with the server date, and
            // false, so the promotion-only parameter is never added to the call.
            return GetCustomerGoodsRetailPrice(db, conn, customerTable, goodsTable, "", false);
        }

        public static string GetCustomerGoodsRetailPrice(Database db, DbConnection conn, string customerTable, string goodsTable, bool onlyCalculateSpromoPrice)
        {
            // Lets the caller ask for the promotion-only calculation; the empty date still falls
            // back to the server date.
            return GetCustomerGoodsRetailPrice(db, conn, customerTable, goodsTable, "", onlyCalculateSpromoPrice);
        }

        /// <summary>
        /// 计算单据商品零售价
        /// - 不包含按批次销售的商品
        /// </summary>
        public static string GetCustomerGoodsRetailPrice(Database db, DbConnection conn, string customerTable, string goodsTable, string date, bool onlyCalculateSpromoPrice)
        {
            //  中间表数据结构
            //      客户编号    商品编号    原始单价    吊牌单价    本店单价    部总单价    区总单价    总管单价    促销单价，
            string dataTable = DatabaseService.NewTempTableName();

            //  新方案/不含单据明细的量销计算
            var cmd = db.GetStoredProcCommand("p_GetCustomerGoodsRetailPrice");
            // The command runs on the caller's conn rather than on a connection opened by db, so
            // it shares that connection with the caller's other work on the named tables.
            cmd.CommandTimeout = DatabaseHelper.SQLCOMMAND_TIMEOUT;
            cmd.Connection = conn;
            db.AddInParameter(cmd, "CustomerTable", DbType.AnsiString, customerTable);
            db.AddInParameter(cmd, "GoodsTable", DbType.AnsiString, goodsTable);
            // A null, empty or whitespace date becomes Common.GetServerDate(); any other string is
            // passed through unparsed, so its format must be one the procedure accepts.
            db.AddInParameter(cmd, "Date", DbType.AnsiString, string.IsNullOrWhiteSpace(date) ? Common.GetServerDate() : date);
            // Only the output table's name goes to the procedure; this method never creates that
            // table itself and returns the same name at the end.
            db.AddInParameter(cmd, "DataTable", DbType.AnsiString, dataTable);
            // When the flag is false nothing is added, so false and "not sent" are the same call
            // here.
            if (onlyCalculateSpromoPrice)
            {
                //  存储过程兼容性处理，现有存储过程 p_GetCustomerGoodsRetailPrice 可能没有参数 OnlyCalculateSpromoPrice.
                if (Generic.ExistProcParam("p_GetCustomerGoodsRetailPrice", "@OnlyCalculateSpromoPrice"))
                {
                    // If the installed procedure lacks the parameter, a true flag is dropped
                    // without error and the call runs as if it were false.
                    db.AddInParameter(cmd, "OnlyCalculateSpromoPrice", DbType.Boolean, onlyCalculateSpromoPrice);
                }
            }
            cmd.ExecuteNonQuery();
            return dataTable;
        }

        /// <summary>
        /// 计算单据商品零售价，按颜色金额计算
        /// </summary>
        public static string GetCustomerGoodsRetailPriceByColorID(Database db, DbConnection conn, string customerTable, string goodsTable
                                                                , string date)
        {

            //  中间表数据结构
            //      客户编号    商品编号    原始单价    吊牌单价    本店单价    部总单价    区总单价    总管单价    促销单价，
            string dataTable = DatabaseService.NewTempTableName();

            //  新方案/不含单据明细的量销计算
            var cmd = db.GetStoredProcCommand("p_GetCustomerGoodsRetailPriceByColorID");
            cmd.CommandTimeout = DatabaseHelper.SQLCOMMAND_TIMEOUT;
            cmd.Connection = conn;
            db.AddInParameter(cmd, "CustomerTable", DbType.AnsiString, customerTable);
            db.AddInParameter(cmd, "GoodsTable", DbType.AnsiString, goodsTable);
            // Same date fallback as the general method: a blank date becomes the server date.
            db.AddInParameter(cmd, "Date", DbType.AnsiString, string.IsNullOrWhiteSpace(date) ? Common.GetServerDate() : date);
            db.AddInParameter(cmd, "DataTable", DbType.AnsiString, dataTable);
            // Unlike the general method, the flag is always true and is sent without checking that
            // the procedure declares it, so this procedure must accept @OnlyCalculateSpromoPrice
            // or the call fails.
            db.AddInParameter(cmd, "OnlyCalculateSpromoPrice", DbType.Boolean, true);
            cmd.ExecuteNonQuery();

            return dataTable;
        }

        /// <summary>
        /// 计算单据商品零售价，按颜色码数金额计算
        /// </summary>
        public static string GetCustomerGoodsRetailPriceBySize(Database db, DbConnection conn, string customerTable, string goodsTable
                                                                , string date)
        {
            //  中间表数据结构
            //      客户编号    商品编号    原始单价    吊牌单价    本店单价    部总单价    区总单价    总管单价    促销单价，
            string dataTable = DatabaseService.NewTempTableName();

            //  新方案/不含单据明细的量销计算
            var cmd = db.GetStoredProcCommand("p_GetCustomerGoodsRetailPriceBySize");
            cmd.CommandTimeout = DatabaseHelper.SQLCOMMAND_TIMEOUT;
            cmd.Connection = conn;
            db.AddInParameter(cmd, "CustomerTable", DbType.AnsiString, customerTable);
            db.AddInParameter(cmd, "GoodsTable", DbType.AnsiString, goodsTable);
            db.AddInParameter(cmd, "Date", DbType.AnsiString, string.IsNullOrWhiteSpace(date) ? Common.GetServerDate() : date);
            db.AddInParameter(cmd, "DataTable", DbType.AnsiString, dataTable);
            // As in the by-color variant, promotion-only is fixed to true and sent
            // unconditionally; only the procedure name differs.
            db.AddInParameter(cmd, "OnlyCalculateSpromoPrice", DbType.Boolean, true);
            cmd.ExecuteNonQuery();

            return dataTable;
        }

        /// <summary>
        /// 计算按批次销售的商品货号零售价
        /// - 某些客户可能没有对应的按批次销售的商品的价格数据，将保持为空
        /// - 对应某商品可能有多个价值, 也将全部计算出来
        /// 
        /// 返回以下字段的价格数据
        /// Customer_ID     VARCHAR(20)
        /// Goods_No        VARCHAR(30)
        /// OriginalDpPrice    NUMERIC(18, 2)
        /// DpPrice         NUMERIC(18, 2)
        /// UnitPrice       NUMERIC(18, 2)
        /// BuPrice         NUMERIC(18, 2)
        /// QiPrice         NUMERIC(18, 2)
        /// PuPrice         NUMERIC(18, 2)
        /// MaiPrice        NUMERIC(18, 2)
        /// </summary>
        public static string GetCustomerGoodsBatchPrice(Database db, DbConnection conn, 
            string customer_ID, string customerTable, string goods_No, string goodsTable)
        {
            // A non-blank customer_ID goes straight to the single-customer overload and
            // customerTable is ignored; the name returned there may point to a table that was
            // never created, whereas the loop path below always returns an existing table.
            if (!string.IsNullOrWhiteSpace(customer_ID))
            {
                return GetCustomerGoodsBatchPrice(db, conn, customer_ID, goods_No, goodsTable);
            }

            string custBatchTable = DatabaseService.NewTempTableName();
            StringBuilder sb = new StringBuilder();
            sb.Clear();
            // TOP 0 with SELECT ... INTO creates an empty table without reading rows; its columns
            // take the types of Customer.Customer_ID, Goods.Goods_No and Goods.DpPrice2, so all
            // seven price columns share DpPrice2's type, and the comma join of Customer and Goods
            // only supplies those column types.
            sb.AppendLine("SELECT TOP 0 A.Customer_ID, B.Goods_No");
            sb.AppendLine("     , B.DpPrice2 AS OriginalDpPrice");
            sb.AppendLine("     , B.DpPrice2 AS DpPrice");
            sb.AppendLine("     , B.DpPrice2 AS UnitPrice");
            sb.AppendLine("     , B.DpPrice2 AS BuPrice");
            sb.AppendLine("     , B.DpPrice2 AS QiPrice");
            sb.AppendLine("     , B.DpPrice2 AS PuPrice");
            sb.AppendLine("     , B.DpPrice2 AS MaiPrice");
            sb.AppendLine("INTO [" + custBatchTable + "]");
            sb.AppendLine("FROM Customer A, Goods B");
            var cmd = db.GetSqlStringCommand(sb.ToString());
            cmd.CommandTimeout = DatabaseHelper.SQLCOMMAND_TIMEOUT;
            cmd.Connection = conn;
            cmd.ExecuteNonQuery();
            // The index on (Customer_ID, Goods_No) is built while the table is still empty, before
            // any per-customer rows are inserted.
            DatabaseService.CreateIndex(db, conn, null, custBatchTable
                , "Customer_ID, Goods_No", "IX_Customer_ID_Goods_No", true);
            //  计算每个客户的数据情况
            cmd = db.GetSqlStringCommand("SELECT DISTINCT Customer_ID FROM [" + customerTable + "] ORDER BY Customer_ID");
            cmd.CommandTimeout = DatabaseHelper.SQLCOMMAND_TIMEOUT;
            cmd.Connection = conn;
            // Each distinct Customer_ID in customerTable is handled once, in ascending order; an
            // empty customerTable leaves the created result table with zero rows.
            DataTable customers = db.ExecuteDataSet(cmd).Tables[0];
            foreach (DataRow row in customers.Rows)
            {
                // Every customer gets a separate p_GetPriceByBatch call with the same goods_No and
                // goodsTable filters, each writing to its own table.
                var batchTable = GetCustomerGoodsBatchPrice(db, conn, row[0].ToString(), goods_No, goodsTable);
                // Skipping a missing table is required, because the INSERT ... SELECT below would
                // fail when it reads from a table that does not exist.
                if (!Commons.ExistTable(batchTable))
                    continue;
                sb.Clear();
                sb.AppendLine("INSERT INTO [" + custBatchTable + "] (Customer_ID, Goods_No, OriginalDpPrice, DpPrice, UnitPrice, BuPrice, QiPrice, PuPrice, MaiPrice)");
                sb.AppendLine("SELECT Customer_ID, Goods_No, OriginalDpPrice, DpPrice, UnitPrice, BuPrice, QiPrice, PuPrice, MaiPrice");
                sb.AppendLine("FROM [" + batchTable + "]");
                // Copies by an explicit column list, so the per-customer table needs these nine
                // columns but may also hold others or order them differently.
                DatabaseHelper.ExecuteCommand(db, conn, sb.ToString());
            }

            return custBatchTable;
        }

        /// <summary>
        /// 计算单个客户的按批次销售的商品零售价
        /// - 返回的临时表，不存续改变
        /// - 不存在所属客户的商品记录，不创建表
        /// </summary>
        public static string GetCustomerGoodsBatchPrice(Database db, DbConnection conn,
            string customer_ID, string goods_No, string goodsTable)
        {
            string dataTable = DatabaseService.NewTempTableName();

            //  新方案/不含单据明细的量销计算
            var cmd = db.GetStoredProcCommand("p_GetPriceByBatch");
            cmd.CommandTimeout = DatabaseHelper.SQLCOMMAND_TIMEOUT;
            cmd.Connection = conn;
            // In the loop path, this value comes from row[0].ToString() of the distinct customer
            // list.
            db.AddInParameter(cmd, "Customer_ID", DbType.AnsiString, customer_ID);
            db.AddInParameter(cmd, "Goods_No", DbType.AnsiString, goods_No);
            db.AddInParameter(cmd, "GoodsTable", DbType.AnsiString, goodsTable);
            db.AddInParameter(cmd, "DataTable", DbType.AnsiString, dataTable);
            cmd.ExecuteNonQuery();
            return dataTable;
        }

        /// <summary>
        /// 获取成本价
        /// </summary>
        /// <param name="db"></param>
        /// <param name="conn"></param>
        /// <param name="costAccountNo">库存账结束日期之前的成本，如果差库存账最近结束日期到日期之间的成本信息，则使用为空</param>
        /// <param name="costDate">库存账结束日期之前的成本，如果差库存账最近结束日期到日期之间的成本信息，则使用开始库存账的日期</param>
        /// <param name="goodsTable">不为空的时候，代表入库的货号,获取成本价只限于入库里面的商品</param>
        /// <returns></returns>
        public static string GetCostPrice(Database db, DbConnection conn, string costAccountNo = "", string costDate = "", string goodsTable = "")
        {
            // Only null or empty is replaced; unlike the retail-price methods, a whitespace-only
            // costDate is kept and handed to ConvertToDateTime.
            if (string.IsNullOrEmpty(costDate))
                costDate = Common.GetServerDate();
            string dataTable = DatabaseService.NewTempTableName();

            var cmd = db.GetStoredProcCommand("pn_GetCostPrice");
            cmd.CommandTimeout = DatabaseHelper.SQLCOMMAND_TIMEOUT;
            cmd.Connection = conn;
            // Omitted optional arguments are sent as empty strings, not as DBNull.
            db.AddInParameter(cmd, "CostAccountNo", DbType.AnsiString, costAccountNo);
            db.AddInParameter(cmd, "GoodsTable", DbType.AnsiString, goodsTable);
            // AddDays(1) moves the value one day later. A costDate of day D at 00:00 is sent as
            // D+1 00:00:00 in yyyy-MM-dd HH:mm:ss form, and any time part in costDate is shifted
            // along with it.
            db.AddInParameter(cmd, "Date", DbType.AnsiString, ConvertService.ConvertToDateTime(costDate).AddDays(1).ToString("yyyy-MM-dd HH:mm:ss"));

            db.AddInParameter(cmd, "DataTable", DbType.AnsiString, dataTable);
            cmd.ExecuteNonQuery();

            return dataTable;
        }

        /// <summary>
        /// 获取公司管理成本
        /// </summary>
        /// <param name="db"></param>
        /// <param name="conn"></param>
        /// <param name="Date">更新库存的日期, 格式 YYYY-MM-DD HH:MM:SS</param>
        /// <returns></returns>
        public static string EasyCost_GetCompanyEasyCost(Database db, DbConnection conn, string Date)
        {
            // Delegates with an empty goods table, so no goods restriction is passed on.
            return EasyCost_GetCompanyEasyCost(db, conn, Date, string.Empty);
        }

        /// <summary>
        /// 获取公司管理成本
        /// </summary>
        /// <param name="db"></param>
        /// <param name="conn"></param>
        /// <param name="Date">更新库存的日期, 格式 YYYY-MM-DD HH:MM:SS</param>
        /// <param name="GoodsTable">货号编码数据表</param>
        /// <returns></returns>
        public static string EasyCost_GetCompanyEasyCost(Database db, DbConnection conn, string Date, string GoodsTable)
        {
            // Company mode: IsCompany is true, the customer and warehouse tables are empty, and
            // IsShowUnitDetailByCompany is always false from this entry point.
            return EasyCost_GetEasyCostPrice(db, conn, true, string.Empty, string.Empty, GoodsTable, Date, false);
        }

        /// <summary>
        /// 获取营销或者门店管理成本
        /// </summary>
        /// <param name="db"></param>
        /// <param name="conn"></param>
        /// <param name="CustomerTable">营销客户编码数据表</param>
        /// <param name="WarehouseTable">仓库编码数据表</param>
        /// <param name="Date">更新库存的日期, 格式 YYYY-MM-DD HH:MM:SS</param>
        /// <returns></returns>
        public static string EasyCost_GetCustomerOrWarehouseEasyCost(Database db, DbConnection conn, string CustomerTable, string WarehouseTable, string Date)
        {
            // Customer or warehouse mode without a goods table: IsCompany is false and GoodsTable
            // is empty.
            return EasyCost_GetEasyCostPrice(db, conn, false, CustomerTable, WarehouseTable, string.Empty, Date, false);
        }

        /// <summary>
        /// 获取营销或者门店管理成本
        /// </summary>
        /// <param name="db"></param>
        /// <param name="conn"></param>
        /// <param name="CustomerTable">营销客户编码数据表</param>
        /// <param name="WarehouseTable">仓库编码数据表</param>
        /// <param name="GoodsTable">货号编码数据表</param>
        /// <param name="Date">更新库存的日期, 格式 YYYY-MM-DD HH:MM:SS</param>
        /// <returns></returns>
        public static string EasyCost_GetCustomerOrWarehouseEasyCost(Database db, DbConnection conn, string CustomerTable, string WarehouseTable, string GoodsTable, string Date)
        {
            // Same as the five-argument overload but passes GoodsTable on. Note that the core
            // method's order is Table, Table, GoodsTable, Date, while the company overload takes
            // Date before GoodsTable.
            return EasyCost_GetEasyCostPrice(db, conn, false, CustomerTable, WarehouseTable, GoodsTable, Date, false);
        }   

        /// <summary>
        /// 易态管理成本计算
        /// </summary>
        /// <param name="db"></param>
        /// <param name="conn"></param>
        /// <param name="IsCompany">是否公司模式</param>
        /// <param name="CustomerTable">客户数据表</param>
        /// <param name="WarehouseTable">仓库数据表</param>
        /// <param name="GoodsTable">货号数据表</param>
        /// <param name="Date">更新库存的日期, 格式 YYYY-MM-DD HH:MM:SS</param>
        /// <param name="IsShowUnitDetailByCompany">公司成本是否加进价计算,并且易态分录明细=进货单的时候才变动</param>
        /// <returns></returns>
        public static string EasyCost_GetEasyCostPrice(Database db, DbConnection conn, bool IsCompany, string CustomerTable, string WarehouseTable, string GoodsTable, string Date, bool IsShowUnitDetailByCompany)
        {
            // Null or empty becomes the server date; unlike GetCostPrice, the date is sent as text
            // with no parsing or one-day shift.
            if (string.IsNullOrEmpty(Date))
                Date = Common.GetServerDate();
            string dataTable = DatabaseService.NewTempTableName();
            var cmd = db.GetStoredProcCommand("pn_GetEasyCostPrice");
            cmd.CommandTimeout = DatabaseHelper.SQLCOMMAND_TIMEOUT;
            cmd.Connection = conn;
            db.AddInParameter(cmd, "IsCompany", DbType.Boolean, IsCompany);
            db.AddInParameter(cmd, "CustomerTable", DbType.AnsiString, CustomerTable);
            db.AddInParameter(cmd, "WarehouseTable", DbType.AnsiString, WarehouseTable);
            db.AddInParameter(cmd, "GoodsTable", DbType.AnsiString, GoodsTable);
            db.AddInParameter(cmd, "Date", DbType.AnsiString, Date);
            db.AddInParameter(cmd, "IsShowUnitDetailByCompany", DbType.AnsiString, IsShowUnitDetailByCompany);
            db.AddInParameter(cmd, "DataTable", DbType.AnsiString, dataTable);

            cmd.ExecuteNonQuery();

            return dataTable;
        }

        #region 核心数据处理业务共用方法

        /// <summary>
        /// 查询范围 - 根据单据记录设置核心数据的筛选范围
        /// - 会构造 p_GetCoreData 参数中的 CustomerTable 和 GoodsTable
        /// - 由外部组织创建和删除，以减少性能开支
        /// - 可用于 [客户] 和 [客户 + 商品] 的范围设置
        /// </summary>
        public static void SetCustAndGoodsRangeByBill(Database db, DbConnection conn,
            string billDataTable, ref string customerTable, ref string goodsTable,
            string customerIDFieldName = "Customer_ID", string goodsIDFieldName = "Goods_No")
        {
            // Blank names are replaced with new temp names and, being ref parameters, returned to
            // the caller. A non-blank name must not name an existing table, because SELECT ...
            // INTO creates the table and fails if it already exists.
            if (string.IsNullOrWhiteSpace(customerTable)) customerTable = DatabaseService.NewTempTableName();
            if (string.IsNullOrWhiteSpace(goodsTable)) goodsTable = DatabaseService.NewTempTableName();
           
            //  计算客户范围并创建索引
            DatabaseHelper.ExecuteCommand(db, conn, string.Format(
                                        "SELECT DISTINCT [{0}] AS Customer_ID INTO [{1}] FROM [{2}]",
                                        customerIDFieldName, customerTable, billDataTable));
            //  计算商品范围并创建索引
            DatabaseHelper.ExecuteCommand(db, conn, string.Format(
                                        "SELECT DISTINCT [{0}] AS Goods_No INTO [{1}] FROM [{2}]",
                                        goodsIDFieldName, goodsTable, billDataTable));
            //  创建数据范围表的索引
            DatabaseService.CreateIndex(db, conn, null, customerTable, "Customer_ID", "IX_Customer_ID", true);
            // Whatever the bill's column names are, the scope tables always carry the columns
            // Customer_ID and Goods_No, which these index calls rely on.
            DatabaseService.CreateIndex(db, conn, null, goodsTable, "Goods_No", "IX_Goods_No", true);
        }

        /// <summary>
        /// 查询范围 - 根据单据记录设置核心数据的筛选范围
        /// - 会构造 p_GetCoreData 参数中的 CustomerTable 和 GoodsTable
        /// - 由外部组织创建和删除，以减少性能开支
        /// - 可用于 [客户] 和 [客户 + 商品] 的范围设置
        /// </summary>
        public static void SetCustAndGoodsColorRangeByBill(Database db, DbConnection conn,
            string billDataTable, ref string customerTable, ref string goodsTable,
            string customerIDFieldName = "Customer_ID", string goodsIDFieldName = "Goods_No", string colorIDFieldName = "ColorID")
        {
            // Follows the same naming and must-not-exist rules as SetCustAndGoodsRangeByBill, but
            // the goods table holds distinct (Goods_No, ColorID) pairs, so one product sold in two
            // colors gives two rows.
            if (string.IsNullOrWhiteSpace(customerTable)) customerTable = DatabaseService.NewTempTableName();
            if (string.IsNullOrWhiteSpace(goodsTable)) goodsTable = DatabaseService.NewTempTableName();
           
            //  计算客户范围并创建索引
            DatabaseHelper.ExecuteCommand(db, conn, string.Format(
                                        "SELECT DISTINCT [{0}] AS Customer_ID INTO [{1}] FROM [{2}]",
                                        customerIDFieldName, customerTable, billDataTable));
            //  计算商品范围并创建索引
            DatabaseHelper.ExecuteCommand(db, conn, string.Format(
                                        "SELECT DISTINCT [{0}] AS Goods_No, [{1}] AS ColorID INTO [{2}] FROM [{3}]",
                                        goodsIDFieldName, colorIDFieldName, goodsTable, billDataTable));
            //  创建数据范围表的索引
            DatabaseService.CreateIndex(db, conn, null, customerTable, "Customer_ID", "IX_Customer_ID", true);
            // The index covers both Goods_No and ColorID even though it keeps the name
            // IX_Goods_No.
            DatabaseService.CreateIndex(db, conn, null, goodsTable, "Goods_No,ColorID", "IX_Goods_No", true);
        }

        #endregion

    }
}
