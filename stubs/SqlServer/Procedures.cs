// Part of the SQL Server stand-in (see Provider.cs): plain bodies for the ERP database's stored procedures
// that the library calls. Each builds the table its DataTable parameter names (or sets its output parameter)
// from the stand-in's tables, filtered by the parameters it is given; p_GetPriceByBatch builds none for a
// customer without rows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace SqlServerStandIn
{
    internal static class Procedures
    {
        private static readonly string[] Stock = { "Warehouse_No", "WarehouseTable", "Goods_No", "GoodsTable", "StartDate", "EndDate", "DataTable" };
        private static readonly string[] CustomerStock = { "Customer_ID", "CustomerTable", "Goods_No", "GoodsTable", "StartDate", "EndDate", "DataTable" };
        private static readonly string[] RetailPrice = { "CustomerTable", "GoodsTable", "Date", "DataTable", "OnlyCalculateSpromoPrice" };

        public static readonly Dictionary<string, string[]> Parameters = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            { "GetSizeCount", new[] { "SizeCount" } },
            { "p_GetUsableStock", new[] { "Warehouse_No", "WarehouseTable", "Goods_No", "GoodsTable", "IsTotal", "IsCalcUStockHold", "DataTable" } },
            { "p_GetUsableStockByCustomer", new[] { "Customer_ID", "CustomerTable", "Goods_No", "GoodsTable", "DataTable" } },
            { "p_ReCalcStockByWarehouse", Stock },
            { "p_ReCalcStockByCustomer", CustomerStock },
            { "p_ReCalcStockByWarehouseForWay", Stock.Concat(new[] { "IsTotal", "BillDataTable" }).ToArray() },
            { "p_ReCalcStockByCustomerForWay", CustomerStock.Concat(new[] { "IsTotal", "BillDataTable" }).ToArray() },
            { "p_GetCustomerGoodsRetailPrice", RetailPrice },
            { "p_GetCustomerGoodsRetailPriceByColorID", RetailPrice },
            { "p_GetCustomerGoodsRetailPriceBySize", RetailPrice },
            { "p_GetPriceByBatch", new[] { "Customer_ID", "Goods_No", "GoodsTable", "DataTable" } },
            { "pn_GetCostPrice", new[] { "CostAccountNo", "GoodsTable", "Date", "DataTable" } },
            { "pn_GetEasyCostPrice", new[] { "IsCompany", "CustomerTable", "WarehouseTable", "GoodsTable", "Date", "IsShowUnitDetailByCompany", "DataTable" } },
            { "p_VipGetAmount", new[] { "Vip", "VipTable", "StartDate", "EndDate", "ReturnUsable", "DataTable" } },
            { "p_VipGetIntegral", new[] { "Vip", "VipTable", "StartDate", "EndDate", "ReturnUsable", "OnlyCalcAddIntegral", "IsUsabeIntegral", "DataTable" } },
        };

        public static Batch Execute(StandInConnection conn, string name, StandInParameterCollection parameters)
        {
            string[] known;
            if (!Parameters.TryGetValue(name, out known))
                throw new InvalidOperationException(string.Format("Could not find stored procedure '{0}'.", name));
            var values = new Dictionary<string, StandInParameter>(StringComparer.OrdinalIgnoreCase);
            foreach (StandInParameter p in parameters)
            {
                string key = p.ParameterName.TrimStart('@');
                if (!known.Contains(key, StringComparer.OrdinalIgnoreCase))
                    throw new InvalidOperationException(string.Format("Procedure or function {0} has too many arguments specified: @{1}.", name, key));
                values[key] = p;
            }
            // Unlike SQL Server, which raises an error when a procedure is called without a
            // parameter that has no default, this stub reads any missing, null or DBNull parameter
            // as an empty string, and the filter built from that parameter is then left out.
            Func<string, string> v = key => values.ContainsKey(key) && values[key].Value != null && !(values[key].Value is DBNull) ? Convert.ToString(values[key].Value) : "";
            Func<string, bool> flag = key => v(key) == "1" || v(key).Equals("true", StringComparison.OrdinalIgnoreCase);
            var batch = new Batch();
            if (name.Equals("GetSizeCount", StringComparison.OrdinalIgnoreCase))
            {
                values["SizeCount"].Value = SizeCount(conn).ToString();
                return batch;
            }
            int count = SizeCount(conn);
            string sizes = Sizes(count, "SUM(S{0}) AS S{0}"), plain = Sizes(count, "S{0}"), minus = Sizes(count, "-S{0}");
            string table = "[" + v("DataTable") + "]", sql;
            switch (name.ToLowerInvariant())
            {
                case "p_getusablestock":
                    string holds = "SELECT 'Sorting' AS BillType, A.SortingID AS BillID, A.Warehouse_No, B.Goods_No, B.ColorID, B.Long, " + Sizes(count, "B.S{0}") +
                                   " FROM Sorting A JOIN SortingDetail B ON A.SortingID = B.SortingID WHERE ISNULL(A.Posted, 0) = 0" +
                                   " UNION ALL SELECT BillType, BillID, StockItemNo, Goods_No, ColorID, Long, " + plain + " FROM OccupyStockDetail";
                    string where = Filter("Warehouse_No", v("Warehouse_No"), v("WarehouseTable")) + Filter("Goods_No", v("Goods_No"), v("GoodsTable"));
                    if (flag("IsCalcUStockHold"))
                        sql = "SELECT * INTO " + table + " FROM (" + holds + ") H WHERE 1 = 1" + where;
                    else
                        sql = Group(flag("IsTotal") ? "" : "Warehouse_No", sizes, table,
                                    "SELECT Warehouse_No, Goods_No, ColorID, Long, " + plain + " FROM Stock WHERE ISNULL(IsWay, 0) = 0" +
                                    " UNION ALL SELECT Warehouse_No, Goods_No, ColorID, Long, " + minus + " FROM (" + holds + ") H", where);
                    break;
                case "p_getusablestockbycustomer":
                    sql = Group("Customer_ID", sizes, table, "SELECT * FROM CustomerStock WHERE ISNULL(IsWay, 0) = 0",
                                Filter("Customer_ID", v("Customer_ID"), v("CustomerTable")) + Filter("Goods_No", v("Goods_No"), v("GoodsTable")));
                    break;
                case "p_recalcstockbywarehouse":
                case "p_recalcstockbywarehouseforway":
                    sql = Group(flag("IsTotal") ? "" : "Warehouse_No", sizes, table, StockRows("Stock", name.EndsWith("ForWay", StringComparison.OrdinalIgnoreCase), v),
                                Filter("Warehouse_No", v("Warehouse_No"), v("WarehouseTable")) + Filter("Goods_No", v("Goods_No"), v("GoodsTable")));
                    break;
                case "p_recalcstockbycustomer":
                case "p_recalcstockbycustomerforway":
                    sql = Group(flag("IsTotal") ? "" : "Customer_ID", sizes, table, StockRows("CustomerStock", name.EndsWith("ForWay", StringComparison.OrdinalIgnoreCase), v),
                                Filter("Customer_ID", v("Customer_ID"), v("CustomerTable")) + Filter("Goods_No", v("Goods_No"), v("GoodsTable")));
                    break;
                case "p_getcustomergoodsretailprice":
                case "p_getcustomergoodsretailpricebycolorid":
                case "p_getcustomergoodsretailpricebysize":
                    bool byColor = !name.EndsWith("RetailPrice", StringComparison.OrdinalIgnoreCase), bySize = name.EndsWith("BySize", StringComparison.OrdinalIgnoreCase);
                    sql = "SELECT C.Customer_ID, G.Goods_No" + (byColor ? ", X.ColorID" : "") + (bySize ? ", S.Size" : "") + Prices("G.UnitPrice") + " INTO " + table +
                          " FROM [" + v("CustomerTable") + "] C, [" + v("GoodsTable") + "] X JOIN Goods G ON G.Goods_No = X.Goods_No" +
                          (bySize ? " JOIN vGoodsSize S ON S.Goods_No = X.Goods_No" : "");
                    break;
                case "p_getpricebybatch":
                    sql = "SELECT B.Customer_ID, B.Goods_No" + Prices("B.UnitPrice") + " INTO " + table +
                          " FROM PriceByBatch B JOIN Goods G ON G.Goods_No = B.Goods_No WHERE B.Customer_ID = " + Literal(v("Customer_ID")) +
                          Filter("B.Goods_No", v("Goods_No"), v("GoodsTable"));
                    break;
                case "pn_getcostprice":
                    sql = CostPrice(table, v("Date"), v("GoodsTable"));
                    break;
                case "pn_geteasycostprice":
                    if (flag("IsCompany"))
                        sql = CostPrice(table, v("Date"), v("GoodsTable"));
                    else
                    {
                        string ids = string.Join(" UNION ", new[] { v("CustomerTable") != "" ? "SELECT Customer_ID AS ID FROM [" + v("CustomerTable") + "]" : null,
                                                                   v("WarehouseTable") != "" ? "SELECT Warehouse_No FROM [" + v("WarehouseTable") + "]" : null }.Where(s => s != null));
                        string cost = "[" + Guid.NewGuid().ToString("N") + "]";
                        TSql.Execute(conn, CostPrice(cost, v("Date"), v("GoodsTable")), null);
                        sql = "SELECT X.ID AS Customer_ID, C.Goods_No, C.CostPrice INTO " + table + " FROM (" + ids + ") X, " + cost + " C\nDROP TABLE " + cost;
                    }
                    break;
                case "p_vipgetamount":
                case "p_vipgetintegral":
                    bool amount = name.EndsWith("Amount", StringComparison.OrdinalIgnoreCase);
                    sql = string.Format("SELECT VIP, SUM({0}) AS {0} INTO {1} FROM Retail WHERE date(Retail_Date) BETWEEN date({2}) AND date({3}){4}{5} GROUP BY VIP",
                                        amount ? "Amount" : "Integral", table, Literal(v("StartDate")), Literal(v("EndDate")),
                                        !amount && flag("OnlyCalcAddIntegral") ? " AND Integral > 0" : "", Filter("VIP", v("Vip"), v("VipTable")));
                    break;
                default:
                    throw new InvalidOperationException(string.Format("Could not find stored procedure '{0}'.", name));
            }
            TSql.Execute(conn, sql, null);
            // p_GetPriceByBatch 没有该客户的商品记录时不建表
            if (name.Equals("p_GetPriceByBatch", StringComparison.OrdinalIgnoreCase) && TSql.Execute(conn, "SELECT COUNT(1) FROM " + table, null).Results[0].Rows[0][0].Equals(0))
                TSql.Execute(conn, "DROP TABLE " + table, null);
            return batch;
        }

        private static int SizeCount(StandInConnection conn)
        {
            Batch b = TSql.Execute(conn, "SELECT COUNT(DISTINCT FieldName) FROM DictSize", null);
            return Convert.ToInt32(b.Results[0].Rows[0][0]);
        }

        private static string Sizes(int count, string format)
        {
            return string.Join(", ", Enumerable.Range(1, count).Select(i => string.Format(format, i)));
        }

        private static string StockRows(string table, bool way, Func<string, string> v)
        {
            return string.Format("SELECT * FROM {0} WHERE ISNULL(IsWay, 0) = {1} AND date(Stock_Date) BETWEEN date({2}) AND date({3})",
                                 table, way ? 1 : 0, Literal(v("StartDate") == "" ? "1900-01-01" : v("StartDate")), Literal(v("EndDate") == "" ? "2100-01-01" : v("EndDate")));
        }

        private static string Group(string key, string sizes, string table, string rows, string where)
        {
            string keys = (key == "" ? "" : key + ", ") + "Goods_No, ColorID, Long";
            return string.Format("SELECT {0}, {1} INTO {2} FROM ({3}) X WHERE 1 = 1{4} GROUP BY {0}", keys, sizes, table, rows, where);
        }

        private static string Prices(string unitPrice)
        {
            return ", G.UnitPrice AS OriginalDpPrice, G.UnitPrice AS DpPrice, " + unitPrice + " AS UnitPrice, G.BuPrice, G.QiPrice, G.PuPrice, G.MaiPrice";
        }

        private static string CostPrice(string table, string date, string goodsTable)
        {
            string before = " < datetime(" + Literal(date) + ")";
            return "SELECT A.Goods_No, A.CostPrice INTO " + table + " FROM GoodsCost A WHERE datetime(A.CostDate)" + before +
                   " AND A.CostDate = (SELECT MAX(CostDate) FROM GoodsCost WHERE Goods_No = A.Goods_No AND datetime(CostDate)" + before + ")" +
                   Filter("A.Goods_No", "", goodsTable);
        }

        private static string Filter(string column, string value, string table)
        {
            string column0 = column.Substring(column.IndexOf('.') + 1);
            return (value == "" ? "" : " AND " + column + " = " + Literal(value)) +
                   (table == "" ? "" : " AND " + column + " IN (SELECT " + column0 + " FROM [" + table + "])");
        }

        private static string Literal(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }
    }
}
