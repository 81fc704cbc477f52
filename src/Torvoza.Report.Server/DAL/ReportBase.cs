/*
 * Base class for reports: subclasses supply Query and GetOutputItem, and this class assembles the
 * package returned with the data. GetResultData loads the report's scheme table and blanks zeroes
 * in nullable numeric columns. It then bundles a record count, optional totals, optional size
 * classes and the scheme into one DataSet. Two process-wide values, the version flag and the size
 * count, are loaded lazily from the database and copied into each instance when it is constructed.
 * Static helpers read size fields from '#'-separated headers and build SQL and expression strings.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Core;
using System.Data.Common;
using Torvoza.Common.Dal;
using Torvoza.Fgs.DAL;

namespace Torvoza.Report.Server
{
    public abstract class ReportBase
    {
        /// <summary>
        /// Process-wide caches. IsLoad records whether IsVersion30Static has been read yet;
        /// sizeCountStatic is guarded by SignProcess.IsReportSelectedMaxSize instead.
        /// </summary>
        private static bool IsVersion30Static = false;
        private static bool IsLoad = false;
        private static int sizeCountStatic;

        #region 常量
        /// <summary>
        /// SQL执行超时时间
        /// </summary>
        public const int SQLCOMMAND_TIMEOUT = 6000;

        /// <summary>
        /// 字段分隔符
        /// </summary>
        private const char HEADER_SEPARATION = '#';
        #endregion

        /// <summary>
        /// Field initializers run on every construction, so creating any report may run the version
        /// check and the GetSizeCount stored procedure. Construction throws if that count is not
        /// positive.
        /// </summary>
        public bool IsVersion30 = GetVersion;

        /// <summary>
        /// A snapshot taken at construction; later changes to SizeCount do not update existing
        /// instances.
        /// </summary>
        public int sizeCount = SizeCount;

        public static bool GetVersion
        {
            get
            {
                if (IsLoad == false)
                {
                    IsVersion30Static = Generic.IsVersion30();
                    IsLoad = true;
                }

                return IsVersion30Static;
            }
            // The setter does not set IsLoad, so a value assigned before the first read is
            // replaced by Generic.IsVersion30() on that read.
            set { IsVersion30Static = value; }
        }

        public static int SizeCount
        {
            get
            {
                // The count is reloaded whenever SignProcess.IsReportSelectedMaxSize is false, so
                // this cache follows whatever code sets that flag.
                if (SignProcess.IsReportSelectedMaxSize == false)
                {
                    sizeCountStatic = GetSizeCount();
                    SignProcess.IsReportSelectedMaxSize = true;
                }

                return sizeCountStatic;
            }
            set { sizeCountStatic = value; }
        }

        #region 抽象方法

        /// <summary>
        /// 抽象获得OutputItem数据
        /// </summary>
        /// <param name="userNo"></param>
        /// <returns></returns>
        public abstract System.Data.DataSet GetOutputItem(string userNo);

        /// <summary>
        /// 抽象方法
        /// </summary>
        /// <returns></returns>
        public abstract System.Data.DataSet Query();
        #endregion

        #region 属性

        /// <summary>
        /// 报表业务代码(Module_ID)
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// UserNo
        /// </summary>
        public string UserNo { get; set; }

        /// <summary>
        /// The column name GetSizeClassData looks for in the result table and matches against
        /// Goods.Goods_No. Override it when a report names its goods-number column differently.
        /// </summary>
        public virtual string GoodsNoFieldName { get { return "货号"; } }

        public virtual List<string> ExcludeSummaryField
        {
            // Builds a fresh list from OutputItemHelper on each read; GetResultData passes it to
            // ReportHelper.GetTotalData.
            get { return OutputItemHelper.GetExcludeSummaryField(); }
        }

        /// <summary>
        /// 显示小计
        /// </summary>
        public virtual bool IsShowSubTotal { get { return true; } }

        /// <summary>
        /// 报表查询条件参数
        /// </summary>
        public DataSet QueryCondition { get; set; }
        #endregion

        #region 虚方法

        /// <summary>
        /// 明晰数据
        /// </summary>
        /// <param name="key"></param>
        /// <returns></returns>
        public virtual DataSet QueryDetail(string key)
        {
            return null;
        }

        /// <summary>
        /// 用于传参方式的查询，在QueryCondition传中输入参数
        /// </summary>
        /// <param name="name"></param>
        /// <param name="parameters"></param>
        /// <returns></returns>
        public virtual DataSet QueryData(string name, object[] parameters)
        {
            return null;
        }

        /// <summary>
        /// 需要转换为NULL的字段
        /// </summary>
        /// <returns></returns>
        public virtual List<string> GetUpdateNullFieldList()
        {
            return GetUpdateNullFieldList(null);
        }

        public virtual List<string> GetUpdateNullFieldList(DataTable schemeData)
        {
            List<string> list = new List<string>();
            // When no scheme table is given, it is fetched by ID alone, without any key suffix.
            if (schemeData == null) schemeData = ReportHelper.GetSchemeData(ID);
            string dataType = "";
            foreach (DataRow row in schemeData.Rows)
            {
                dataType = row["DataTypeName"].ToString();
                // A column qualifies only when it allows DB null and its DataTypeName is exactly
                // one of the five lowercase numeric names. For example, a nullable "int" column is
                // listed, while a nullable "varchar" or a non-nullable "decimal" is not.
                if (Convert.ToBoolean(row["AllowDBNull"]) &&
                    (dataType == "decimal" || dataType == "int" ||
                    dataType == "double" || dataType == "float" || dataType == "numeric"))
                {
                    list.Add(row["ColumnName"].ToString());
                }
            }
            return list;
        }
        #endregion

        public static string GetSizeField(string fieldName)
        {
            if (string.IsNullOrEmpty(fieldName)) return "";
            string[] fieldList = fieldName.Split(HEADER_SEPARATION);
            foreach (string de in fieldList)
            {
                // Returns the first '#'-separated segment that is 's' or 'S' followed by one or
                // more digits, lowercased: "Goods#S12#Qty" gives "s12". A bare "s" fails the digit
                // match and is skipped, and no match gives an empty string.
                if (de.Length > 0 && de.Substring(0, 1).ToLower() == "s" &&
                    System.Text.RegularExpressions.Regex.IsMatch(de.Substring(1), "^[0-9]+$"))
                {
                    return de.ToLower();
                }
            }
            return "";
        }
        /// <summary>
        /// 取结果数据
        /// </summary>
        /// <param name="recordCount">行数(如果无法统计，则给-1)</param>
        /// <returns></returns>
        public DataSet GetResultData(int recordCount, string key = "")
        {
            DataSet tables = new DataSet();
            string id = ReportHelper.GetID(ID, key);
            DataTable schemeData = ReportHelper.GetSchemeData(id);
            // The null list is computed before the updates below because UpdateZeroToNull uses it
            // to pick the columns to change.
            List<string> nullList = GetUpdateNullFieldList(schemeData);
            ReportHelper.UpdateTrimSpace(schemeData);
            ReportHelper.UpdateZeroToNull(schemeData, nullList);
            // A negative count makes the method count the rows itself through ReportHelper.
            if (recordCount < 0) recordCount = ReportHelper.GetDataRowCount(id);
            // Result table order: RecordCount first, then totals and SizeClass when present, with
            // Scheme always last.
            DataTable rowCount = new DataTable("RecordCount");
            rowCount.Columns.Add("RecordCount", typeof(int));
            rowCount.Rows.Add(new object[] { recordCount });
            tables.Tables.Add(rowCount);
            DataTable totalData = ReportHelper.GetTotalData(id, ExcludeSummaryField);
            if (totalData != null)
                tables.Tables.Add(totalData);
            DataTable sizeClassData = GetSizeClassData(key);
            if (sizeClassData != null)
                tables.Tables.Add(sizeClassData);
            schemeData.TableName = "Scheme";
            tables.Tables.Add(schemeData);
            return tables;
        }

        private DataTable GetSizeClassData(string key = "")
        {
            StringBuilder strSQL = new StringBuilder();
            Database db = DatabaseService.NewDatabase();
            string id = ReportHelper.GetID(ID, key);
            string tempTable = ReportHelper.GetTempDatabaseTable(id);
            string strFind;
            string objectName;
            // Without a temp database, the column check queries the current database for the
            // object named by id. Otherwise it queries that database's sys.columns for the temp
            // table name.
            if (string.IsNullOrEmpty(ReportHelper.TempDatabaseName))
            {
                strFind = "SELECT 1 FROM sys.columns where object_id = object_id(@ObjectName) and name = @ColumnName";
                objectName = id;
            }
            else
            {
                strFind = string.Format("SELECT 1 FROM {0}.sys.columns WHERE object_id = object_id(@ObjectName) and name = @ColumnName", ReportHelper.TempDatabaseName);
                objectName = tempTable;
            }
            DbCommand commandFind = db.GetSqlStringCommand(strFind);
            db.AddInParameter(commandFind, "@ObjectName", DbType.String, objectName);
            db.AddInParameter(commandFind, "@ColumnName", DbType.String, GoodsNoFieldName);
            // ExecuteScalar gives null when no row matches, meaning the result table has no
            // goods-number column, so no SizeClass table is produced.
            if (db.ExecuteScalar(commandFind) == null) return null;
            strSQL.Clear();
            strSQL.AppendLine("SELECT DISTINCT Size_Class");
            strSQL.AppendLine("FROM Goods A");
            // The column name is bracket-quoted with any ']' doubled, so it is read as one
            // identifier.
            strSQL.AppendLine("WHERE EXISTS (SELECT 1 FROM " + tempTable + " WHERE [" + GoodsNoFieldName.Replace("]", "]]") + "] = A.Goods_No)");
            strSQL.AppendLine("ORDER BY Size_Class");
            commandFind = db.GetSqlStringCommand(strSQL.ToString());
            // Copy detaches the table from the DataSet returned by ExecuteDataSet. A DataTable can
            // belong to only one DataSet, and GetResultData adds it to another.
            DataTable sizeClass = db.ExecuteDataSet(commandFind).Tables[0].Copy();
            sizeClass.TableName = "SizeClass";
            return sizeClass;
        }

        private static int GetSizeCount()
        {
            Database db = DatabaseService.NewDatabase();
            DbCommand dbCmd = db.GetStoredProcCommand("GetSizeCount");
            db.AddOutParameter(dbCmd, "SizeCount", DbType.AnsiString, 4);
            dbCmd.CommandTimeout = SQLCOMMAND_TIMEOUT;
            db.ExecuteNonQuery(dbCmd);
            int sizeCount = ConvertService.ConvertToInt(db.GetParameterValue(dbCmd, "SizeCount"));
            // A count of zero or less throws. This also aborts any report construction that is the
            // first to read SizeCount.
            if (sizeCount <= 0)
            {
                throw new Exception("未添加尺码数据或未做尺码构造");
            }
            return sizeCount;
        }

        public static string JoinSQL(string sqlItem, string groupItem, string havingItem, string orderItem)
        {
            // Each part is followed by CRLF even when empty. For example, ("SELECT a FROM t", "",
            // "", "ORDER BY a") gives four lines, with two blank ones in the middle.
            return string.Format("{0}\r\n{1}\r\n{2}\r\n{3}\r\n", sqlItem, groupItem, havingItem, orderItem);
        }

        public static string GetExpressString(string fieldString, string extString = "")
        {
            // Wraps the field and optional suffix in '#'; for example, ("Qty", "_1") gives
            // "#Qty_1#".
            return string.Format("#{0}{1}#", fieldString, extString);
        }
    }
}
