/*
 * Fills a report table's picture column with each row's goods picture from the GoodsPicture table,
 * matching rows by goods number.
 */
using System;
using System.Data;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;

namespace Torvoza.Report.Export
{
    /// <summary>
    /// 报表的货品图片
    /// </summary>
    public class GoodsPicture
    {
        /// <summary>
        /// 图片栏位 (OutputItemHelper.AddPicture 的输出项)
        /// </summary>
        public const string PICTURE_FIELD = "图片";

        /// <summary>
        /// 货号栏位 (ReportBase.GoodsNoFieldName)
        /// </summary>
        public const string GOODS_NO_FIELD = "货号";

        /// <summary>
        /// 以各行货号的图片 (GoodsPicture.Picture) 填入图片栏位
        /// </summary>
        public void WritePictureToDataTable(DataTable data)
        {
            // Nothing happens unless the table has both the picture column and the goods number
            // column.
            if (!data.Columns.Contains(PICTURE_FIELD) || !data.Columns.Contains(GOODS_NO_FIELD)) return;

            DataColumn column = data.Columns[PICTURE_FIELD];
            // A column that is not byte[] is replaced by a byte[] column at the same position, so
            // its old values are dropped and every row starts as DBNull.
            if (column.DataType != typeof(byte[]))
            {
                int ordinal = column.Ordinal;
                data.Columns.Remove(column);
                column = data.Columns.Add(PICTURE_FIELD, typeof(byte[]));
                column.SetOrdinal(ordinal);
            }

            Database db = DatabaseService.NewDatabase();
            // All non-null pictures are loaded at once, then each data row scans them for the
            // first goods number equal ignoring case; rows with no match keep DBNull.
            DbCommand cmd = db.GetSqlStringCommand("SELECT Goods_No, Picture FROM GoodsPicture WHERE Picture IS NOT NULL");
            DataTable pictures = db.ExecuteDataSet(cmd).Tables[0];
            foreach (DataRow row in data.Rows)
            {
                string goodsNo = ConvertService.ConvertToString(row[GOODS_NO_FIELD]);
                foreach (DataRow picture in pictures.Rows)
                {
                    if (string.Equals(ConvertService.ConvertToString(picture["Goods_No"]), goodsNo, StringComparison.OrdinalIgnoreCase))
                    {
                        row[column] = picture["Picture"];
                        break;
                    }
                }
            }
        }
    }
}
