/*
 * Builds a copy of a caller-named data table with barcode columns joined on, working on the
 * caller's open connection. Barcode rows whose goods, color, long and size key appears in the data
 * table are first collapsed into one row per key in a new temporary table, which is then indexed.
 * The data table is then left-joined to it into a second new table, whose name is returned. When
 * the Barcode table has a Type column, type 0 or NULL fills Barcode and type 1 fills BarcodeGB;
 * otherwise only Barcode is produced.
 */
using System;
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Text;
using Torvoza.Core;

namespace Torvoza.Report.Server.DAL
{
    public class Business
    {
        public static string GetBarcodeTable(Database db, DbConnection conn, string dataTable)
        {
            StringBuilder sbSQL = new StringBuilder();
            string strResultTableName = DatabaseService.NewTempTableName();
            string strBarcodeTableName = DatabaseService.NewTempTableName();
            // This flag sets the shape of the grouping query, the index columns and the final
            // select list, so all three stay consistent.
            bool existTypeColumn = Fgs.DAL.Generic.ExistColumn("BarCode", "Type");
            DbCommand command;

            sbSQL.Clear();
            sbSQL.AppendLine("SELECT Goods_No, ColorID, Long, Size");
            if (existTypeColumn)
            {
                // MIN picks one barcode per key and type; a NULL Type counts as 0. Example: a key
                // with barcodes A (Type 0) and B (Type 1) gives Barcode A and BarcodeGB B.
                sbSQL.AppendLine("     , MIN(CASE WHEN ISNULL(X.Type, 0) = 0 THEN X.Barcode ELSE NULL END) Barcode");
                sbSQL.AppendLine("     , MIN(CASE WHEN ISNULL(X.Type, 0) = 1 THEN X.Barcode ELSE NULL END) BarcodeGB");
            }
            else
            {
                sbSQL.AppendLine("     , MIN(X.Barcode) Barcode");
            }
            sbSQL.AppendLine("INTO [" + strBarcodeTableName + "]");
            sbSQL.AppendLine("FROM Barcode X");
            // EXISTS limits the grouping to keys that actually occur in the data table, so the
            // barcode table stays no larger than needed.
            sbSQL.AppendLine("WHERE EXISTS (SELECT 1 FROM [" + dataTable + "]");
            sbSQL.AppendLine("              WHERE Goods_No = X.Goods_No");
            sbSQL.AppendLine("                AND ColorID = X.ColorID");
            sbSQL.AppendLine("                AND Long = X.Long");
            sbSQL.AppendLine("                AND Size = X.Size");
            sbSQL.AppendLine("             )");
            sbSQL.AppendLine("GROUP BY Goods_No, ColorID, Long, Size");
            command = db.GetSqlStringCommand(sbSQL.ToString());
            // Each command is bound to conn so all three statements run on the caller's
            // connection, in order: create, index, then join.
            command.Connection = conn;
            command.ExecuteNonQuery();
            command = db.GetSqlStringCommand(string.Format("CREATE CLUSTERED INDEX IX_Barcode ON [" + strBarcodeTableName + "] (Barcode {0})", existTypeColumn ? ", BarcodeGB" : string.Empty));
            command.Connection = conn;
            command.ExecuteNonQuery();
            sbSQL.Length = 0;
            sbSQL.AppendFormat("SELECT A.*, B.Barcode {0} \n", existTypeColumn ? ", B.BarcodeGB" : string.Empty);
            sbSQL.AppendLine("INTO [" + strResultTableName + "]");
            // LEFT JOIN keeps every data row; rows with no matching barcode get NULL in the
            // barcode columns.
            sbSQL.AppendLine("FROM [" + dataTable + "] A LEFT JOIN [" + strBarcodeTableName + "] B ON A.Goods_No = B.Goods_No");
            sbSQL.AppendLine("                                                              AND A.ColorID = B.ColorID");
            sbSQL.AppendLine("                                                              AND A.Long = B.Long");
            sbSQL.AppendLine("                                                              AND A.Size = B.Size");
            command = db.GetSqlStringCommand(sbSQL.ToString());
            command.Connection = conn;
            command.ExecuteNonQuery();
            return strResultTableName;
        }
    }
}
