/*
 * Reads size data from the size dictionary and the goods tables. GetSizeData pivots DictSize into
 * one row per size class, with columns S1 to Sn, where n is the distinct FieldName count given by
 * GetMaxSizeCount. Any error in that process is caught and reported through Code and Message
 * rather than thrown. The two lookups by goods number run a parameterized query and return the raw
 * result, letting exceptions propagate.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;

namespace Torvoza.Report.Server.DAL
{
    public class GoodsSize
    {
        //并沒有呼叫 Select TOP 1 SizeMax FROM SizeScheme
        public static int GetMaxSizeCount()
        {
            Database db = DatabaseService.NewDatabase();
            // Counts distinct FieldName values across all size classes, which sets how many S
            // columns the pivot table gets.
            DbCommand cmd = db.GetSqlStringCommand("SELECT COUNT(DISTINCT FieldName) FROM DictSize");
            var result = db.ExecuteScalar(cmd);
            // The null check returns 0 when no scalar comes back; otherwise the value is cast
            // straight to int.
            if (result == null) return 0;
            return (int)result;
        }

        public static ResultDataSet GetSizeData()
        {
            ResultDataSet result = new ResultDataSet();
            try
            {
                int MaxSizeCount = GetMaxSizeCount();
                result.Result = new DataSet();
                //创建Schema
                DataTable dtSizeData = result.Result.Tables.Add("SizeData");
                dtSizeData.Columns.Add("Size_Class", typeof(string));
                // Creates columns S1 to Sn. Step 148 writes to the column named by each FieldName,
                // so FieldName values must match these names (for example "S3"); any other value
                // throws and lands in the catch below.
                for (int i = 1; i <= MaxSizeCount; i++)
                {
                    dtSizeData.Columns.Add("S" + i, typeof(string));
                }
                // With no sizes the caller still gets the schema, just Size_Class and no rows.
                if (MaxSizeCount == 0) return result;

                Database db = DatabaseService.NewDatabase();
                DbCommand cmd = db.GetSqlStringCommand("SELECT Size_Class, FieldName, Size FROM DictSize ORDER BY Size_Class, FieldName");
                DataTable dtSize = db.ExecuteDataSet(cmd).Tables[0];

                // Yields each distinct Size_Class once, in ascending order, so output rows are
                // sorted by class.
                var sizegroup = dtSize.AsEnumerable().GroupBy(q => q.Field<string>("Size_Class")).OrderBy(r => r.Key).Select(r => new { SizeClass = r.Key });
                foreach (var size in sizegroup)
                {
                    // Picks every dictionary row of the current class; each one fills one S column
                    // of the new row, and S columns with no entry stay DBNull.
                    DataRow[] sizerows = dtSize.Select(string.Format("Size_Class = '{0}'", size.SizeClass));
                    DataRow drNewSize = dtSizeData.NewRow();
                    drNewSize["Size_Class"] = size.SizeClass;
                    foreach (DataRow sizerow in sizerows)
                    {
                        string fieldName = sizerow["FieldName"].ToString();
                        drNewSize[fieldName] = sizerow["Size"];
                    }
                    dtSizeData.Rows.Add(drNewSize);
                }
            }
            catch (Exception ex)
            {
                // Code 1 marks failure; Result may still hold the partly filled table built before
                // the error.
                result.Code = 1;
                result.Message = ex.Message;
            }
            return result;
        }
        public static ResultDataSet GetSizeDataByGoods_No(string goods_No)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Clear();
            sbSQL.AppendLine("SELECT FieldName, Size");
            sbSQL.AppendLine("FROM vGoodsSize");
            sbSQL.AppendLine("WHERE Goods_No = @Goods_No");
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = db.GetSqlStringCommand(sbSQL.ToString());
            db.AddInParameter(cmd, "@Goods_No", DbType.AnsiString, goods_No);
            // Code and Message are left at their defaults here; failures surface as exceptions.
            ResultDataSet result = new ResultDataSet { Result = db.ExecuteDataSet(cmd) };
            return result;
        }
        public static ResultString GetSizeClassByGoods_No(string goods_No)
        {
            Database db = DatabaseService.NewDatabase();
            DbCommand cmd = db.GetSqlStringCommand("SELECT Size_Class FROM Goods WHERE Goods_No = @Goods_No");
            db.AddInParameter(cmd, "@Goods_No", DbType.AnsiString, goods_No);
            // The "as string" cast yields null when the goods number is unknown or its Size_Class
            // is NULL.
            ResultString result = new ResultString() { Result = db.ExecuteScalar(cmd) as string };
            return result;
        }
    }
}
