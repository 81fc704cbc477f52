/*
 * Helpers for reports whose data sits in a table named by report id (plus an optional key), stored
 * in the temp database named by TempDatabaseName. Report classes are created by reflection in
 * GetReportInstance, and their data is read whole or by page using the RowNumber column. Totals
 * are SUMs over numeric columns, taken from the schema that GetSchemeData reads. Size columns
 * beyond the largest size count actually used are trimmed. The data table can be updated in place
 * (zero to NULL, right trim), exported to an .xlsx file, or filtered into a new table with
 * RowNumber rebuilt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Data;
using Torvoza.Core;
using Torvoza.Report.Export;

namespace Torvoza.Report.Server
{
    public class ReportHelper
    {
        /// <summary>
        /// Paging column in every report data table; it is stripped from returned data and schema.
        /// </summary>
        private const string ROWNUMBER = "RowNumber";
        /// <summary>
        /// Cache for TempDatabaseName; filled on first read of the property.
        /// </summary>
        private static string _TempDatabaseName;

        /// <summary>
        /// 根据页码取报表资料――for  计量系统
        /// </summary>
        /// <param name="id"></param>
        /// <param name="reportDll"></param>
        /// <param name="moduleID"></param>
        /// <returns></returns>
        public static DataSet GetReportDataByPageIndex(string id,  string reportDll, string moduleID)
        {
            // An empty key makes GetID return the id unchanged.
            return GetReportDataByPageIndex(id, "",  reportDll, moduleID);
        }
        public static DataSet GetReportDataByPageIndex(string id,string key, string reportDll, string moduleID)
        {
            ReportBase report = GetReportInstance(id,  reportDll, moduleID);
            // Page index and size of 0 return the whole table.
            return GetReportDataByPageIndex(report, GetID(id, key), 0, 0);
        }

        /// <summary>
        /// 根据页码取报表资料
        /// </summary>
        /// <param name="id"></param>
        /// <param name="pageIndex">0 - 表示取全部资料</param>
        /// <param name="pageSize">0 - 表示取全部资料</param>
        /// <returns></returns>
        public static DataSet GetReportDataByPageIndex(ReportBase report, string id, int pageIndex, int pageSize)
        {
            return GetReportDataByPageIndex(report, id, pageIndex, pageSize, string.Empty);
        }

        public static DataSet GetReportDataByPageIndex(ReportBase report, string id, int pageIndex, int pageSize, string strAnotherID)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Clear();
            sbSQL.AppendLine("SELECT * ");
            sbSQL.AppendLine("FROM " + GetTempDatabaseTable(id));
            // Paging applies only when both values are nonzero. Example: pageIndex 2, pageSize 50
            // gives pageBegin 50 and pageEnd 100, so RowNumber 51 to 100.
            if (pageIndex != 0 && pageSize != 0)
            {
                sbSQL.AppendLine("WHERE RowNumber > @PageBegin AND RowNumber <= @PageEnd");
            }
            Database db = DatabaseService.NewDatabase(true);
            DbCommand cmd = db.GetSqlStringCommand(sbSQL.ToString());
            int pageBegin = pageSize * (pageIndex - 1);
            int pageEnd = pageSize * pageIndex;
            // The parameters are added in both cases; without the WHERE clause they go unused.
            db.AddInParameter(cmd, "@PageBegin", DbType.Int32, pageBegin);
            db.AddInParameter(cmd, "@PageEnd", DbType.Int32, pageEnd);
            DataSet ds = db.ExecuteDataSet(cmd);
            // The table must contain RowNumber, or Columns.Remove throws.
            ds.Tables[0].Columns.Remove(ROWNUMBER);
            // strAnotherID, when not blank, makes the size trimming look at a different table than
            // the one read here.
            RemoveBlankSizeColumn(id, report, ds, strAnotherID);
            return ds;
        }

        public static void RemoveBlankSizeColumn(string id, ReportBase report, DataSet ds)
        {
            RemoveBlankSizeColumn(id, report, ds, string.Empty);
        }

        public static void RemoveBlankSizeColumn(string id, ReportBase report, DataSet ds, string strAnotherID)
        {
            StringBuilder sbSQL = new StringBuilder();
            Database db = DatabaseService.NewDatabase(true);
            // From here on the other table's name replaces id for every lookup, including the
            // index creation and the size count.
            if (!string.IsNullOrWhiteSpace(strAnotherID))
            {
                id = strAnotherID;
            }
            string tableName = GetTempDatabaseTable(id);
            string SQL;
            // Looks up the goods-number column in the temp database's catalog; if the table lacks
            // it, no size columns are removed.
            if (string.IsNullOrEmpty(TempDatabaseName))
                SQL = string.Format("SELECT 1 FROM sys.columns where object_id = object_id('{0}') and name = '{1}'", id, report.GoodsNoFieldName);
            else
                SQL = string.Format("SELECT 1 FROM {0}.sys.columns WHERE object_id = object_id('{1}') and name = '{2}'", TempDatabaseName, tableName, report.GoodsNoFieldName);
            DbCommand cmd = db.GetSqlStringCommand(SQL);
            
            // ExecuteScalar gives null when the catalog query matches no row.
            if (db.ExecuteScalar(cmd) == null)  return; 

            if (report.GoodsNoFieldName.Trim().Length > 0)
            {
                // Indexes the goods-number column to speed the EXISTS lookup below. The name is
                // "PK" plus a GUID with dashes removed, so repeated calls never collide on the
                // index name.
                SQL = string.Format("CREATE NONCLUSTERED INDEX PK{0} ON {1} ([{2}])",Guid.NewGuid().ToString().Replace("_",string.Empty).Replace("-",string.Empty), tableName, report.GoodsNoFieldName);
                cmd = db.GetSqlStringCommand(SQL);
                // The shared longer timeout applies, since indexing a large table can take a
                // while.
                cmd.CommandTimeout = DatabaseHelper.SQLCOMMAND_TIMEOUT;
                db.ExecuteNonQuery(cmd);
            }

            sbSQL.Clear();
            // Finds the most posted sizes any size class has, among goods present in the table.
            // Example: goods in classes with 5 and 8 posted sizes give 8.
            sbSQL.AppendLine("SELECT MAX(SizeCount)");
            sbSQL.AppendLine("FROM (SELECT Size_Class,COUNT(*) AS SizeCount FROM DictSize WHERE Posted=1 GROUP BY Size_Class) A");
            sbSQL.AppendLine("INNER JOIN Goods B ON A.Size_Class = B.Size_Class");
            sbSQL.AppendLine("WHERE EXISTS (SELECT 1 FROM " + tableName + " WHERE [" + report.GoodsNoFieldName + "] = B.Goods_No)");
            cmd = db.GetSqlStringCommand(sbSQL.ToString());
            int nGoodsMaxSizeCount = ConvertService.ConvertToInt(db.ExecuteScalar(cmd));
            // When that maximum equals the report's size count, every size column is in use and
            // nothing is removed.
            if (nGoodsMaxSizeCount == report.sizeCount) //没有空的码产（没必要删除列）
            {
                return;
            }
            for (int i = 0; i < ds.Tables[0].Columns.Count; ++i)
            {
                DataColumn dc = ds.Tables[0].Columns[i];
                // GetSizeField returns a non-blank size field name for size columns; its text
                // after the first character is parsed as the size number, for example "S7" gives
                // 7.
                string strSizeColumn = ReportBase.GetSizeField(dc.ColumnName);
                if (!string.IsNullOrWhiteSpace(strSizeColumn))
                {
                    int nSizeNo;
                    if (int.TryParse(strSizeColumn.Substring(1), out nSizeNo))
                    {
                        if (nSizeNo > nGoodsMaxSizeCount)
                        {
                            // Columns numbered above the maximum are removed; with a maximum of 5,
                            // S6 onward go.
                            ds.Tables[0].Columns.Remove(dc.ColumnName);
                            // Removal shifts later columns left by one, so the index steps back to
                            // avoid skipping the next column.
                            --i;
                        }
                    }
                }
            }
        }

        public static string TempDatabaseName
        {
            get
            {
                if (_TempDatabaseName != null) return _TempDatabaseName;

                // Reads the TempDatabase value from appSettings in the config file text; if it is
                // missing or empty, "tempdb" is used.
                string configValue = CommonService.GetConfigValue(DatabaseService.GetConfigFileText(), "//appSettings//add[@key='TempDatabase']", "value");
                if (string.IsNullOrEmpty(configValue))
                    _TempDatabaseName = "tempdb";
                else
                    _TempDatabaseName = configValue;
                return _TempDatabaseName;
            }
        }
        
        /// <summary>
        /// Builds a three-part name. Example: TempDatabaseName "tempdb" and table "R1" give
        /// "tempdb.dbo.[R1]".
        /// </summary>
        public static string GetTempDatabaseTable(string tableName)
        {
            if (string.IsNullOrEmpty(TempDatabaseName)) return tableName;
            return string.Format("{0}.dbo.[{1}]", TempDatabaseName, tableName); 
        }

        /// <summary>
        /// 返回总计栏资料
        /// </summary>
        /// <returns></returns>
        public static DataTable GetTotalData(string id, List<string> excludeField)
        {
            // Page bounds of 0 make the overload below sum the whole table and name the result
            // TotalData.
            return GetTotalData(id, excludeField, 0, 0);
        }
        public static void LogDb(string message)
        {
            Database db = DatabaseService.NewDatabase();
            // The message is sent as a parameter of a SELECT whose result is discarded, so it
            // reaches the server as statement traffic and nothing is written to any table.
            DbCommand command = db.GetSqlStringCommand("SELECT @Message");
            db.AddInParameter(command, "@Message", DbType.String, message);
            db.ExecuteNonQuery(command);
        }
        /// <summary>
        /// 返回小计栏资料
        /// </summary>
        /// <returns></returns>
        public static DataTable GetTotalData(string id, List<string> excludeField, int pageBegin, int pageEnd)
        {
            List<string> calcFieldList = GetCalculateFieldList(id, excludeField);
            // With no numeric columns left after exclusions, null is returned and no query runs.
            if (calcFieldList.Count == 0) return null;

            // Unlike GetReportDataByPageIndex, these arguments are RowNumber bounds, not a page
            // number: pageBegin 50 and pageEnd 100 sum rows 51 to 100.
            bool byPage = (pageBegin != 0 || pageEnd != 0);

            Database db = DatabaseService.NewDatabase(true);
            DbCommand cmd = db.GetSqlStringCommand(GetCalculateSQL(id, calcFieldList, byPage));
            if (byPage)
            {
                db.AddInParameter(cmd, "@PageBegin", DbType.Int32, pageBegin);
                db.AddInParameter(cmd, "@PageEnd", DbType.Int32, pageEnd);
            }
            // Copy detaches the table from its DataSet so the caller can add it to another
            // DataSet.
            DataTable dt = db.ExecuteDataSet(cmd).Tables[0].Copy();
            // The name tells callers whether they got page subtotals or grand totals.
            dt.TableName = byPage ? "SubTotalData" : "TotalData";
            return dt;
        }
        public static DataTable GetSchemeData(string id)
        {
            Database db = DatabaseService.NewDatabase(true);
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // TOP 0 fetches no rows; the reader's schema table has one row per column, with
                // ColumnName and DataTypeName, which the methods below read.
                DbCommand cmd = db.GetSqlStringCommand("SELECT TOP 0 * FROM " + GetTempDatabaseTable(id));
                cmd.Connection = conn;
                DataTable dt;
                using (IDataReader rd = cmd.ExecuteReader())
                {
                    dt = rd.GetSchemaTable();
                }
                // The table name is set to the id so UpdateZeroToNull and UpdateTrimSpace can
                // rebuild the data table name from the schema alone.
                dt.TableName = id;
                // RowNumber is dropped so it is neither summed as an int column nor passed to the
                // export as a field.
                DataRow[] drs = dt.Select(string.Format("ColumnName = '{0}'", ROWNUMBER));
                if (drs.Any())
                {
                    dt.Rows.Remove(drs[0]);
                    dt.AcceptChanges();
                }
                return dt;
            }
        }
        public static int GetDataRowCount(string id)
        {
            int dataRowCount = 0;
            Database db = DatabaseService.NewDatabase(true);
            using (DbConnection conn = db.CreateConnection())
            {
                conn.Open();
                // Counts every row of the whole table, ignoring paging.
                DbCommand cmd = db.GetSqlStringCommand("SELECT COUNT(1) FROM " + GetTempDatabaseTable(id));
                cmd.Connection = conn;
                dataRowCount = ConvertService.ConvertToInt(cmd.ExecuteScalar());
            }
            return dataRowCount;
        }

        #region 计算栏

        private static List<string> GetCalculateFieldList(string id, List<string> excludeField)
        {
            return GetCalculateFieldList(GetSchemeData(id), excludeField);
        }

        /// <summary>
        /// A column is summed when its SQL type name is one of the five listed numeric types and it
        /// is not excluded.
        /// </summary>
        private static List<string> GetCalculateFieldList(DataTable schemeData, List<string> excludeField)
        {
            List<string> calcFieldList = new List<string>();
            string colName = "";
            string colDataTypeName = "";
            foreach (DataRow dr in schemeData.Rows)
            {
                colName = dr["ColumnName"].ToString();
                colDataTypeName = dr["DataTypeName"].ToString();
                if (colDataTypeName == "decimal" || colDataTypeName == "int" || colDataTypeName == "double" || colDataTypeName == "float" || colDataTypeName == "numeric")
                {
                    if (!IsExcludeField(colName, excludeField))
                        calcFieldList.Add(colName);
                }
            }
            return calcFieldList;
        }

        /// <summary>
        /// Patterns containing "*" have the asterisks removed and match anywhere in the name, so
        /// "Amt*" matches "TotalAmt1". Other patterns need an exact, case-sensitive match.
        /// </summary>
        private static bool IsExcludeField(string fieldName, List<string> excludeField)
        {
            foreach (string p in excludeField)
            {
                if (p.Contains("*"))
                {
                    if (fieldName.Contains(p.Replace("*", "")))
                        return true;
                }
                else
                {
                    if (fieldName.Equals(p))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Each field adds ", SUM([f]) AS [f]"; Substring(2) removes the leading ", ". The list
        /// must not be empty, or Substring throws, which GetTotalData ensures by returning early.
        /// </summary>
        private static string GetCalculateSQL(string id,IEnumerable<string> calcFieldList, bool byPage)
        {
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Clear();
            foreach (string calcFieldName in calcFieldList)
            {
                sbSQL.AppendFormat(", SUM([{0}]) AS [{0}]", calcFieldName);
            }

            if (byPage)
                return string.Format("SELECT {0} FROM {1} WHERE RowNumber > @PageBegin AND RowNumber <= @PageEnd", sbSQL.ToString().Substring(2), GetTempDatabaseTable(id));
            else
                return string.Format("SELECT {0} FROM {1}", sbSQL.ToString().Substring(2), GetTempDatabaseTable(id));
        }

        public static void UpdateZeroToNull(string id, List<string> includeField)
        {
            if (includeField == null) return;
            // The schema is read first so only the listed fields with a numeric type are updated.
            UpdateZeroToNull(GetSchemeData(id), includeField);
        }
        public static void UpdateZeroToNull(DataTable schemeData, List<string> includeField)
        {
            if (includeField == null) return;
            string sbSQL = "";
            string colName = "";
            string colDataTypeName = "";
            string tableName = schemeData.TableName;

            Database db = DatabaseService.NewDatabase(true);

            foreach (DataRow dr in schemeData.Rows)
            {
                colName = dr["ColumnName"].ToString();
                colDataTypeName = dr["DataTypeName"].ToString();
                // Only fields in the list and of a numeric type get a clause, for example ", [Qty]
                // = CASE WHEN [Qty] = 0 THEN NULL ELSE [Qty] END".
                if (includeField.Contains(colName) && (colDataTypeName == "decimal" || colDataTypeName == "int" || colDataTypeName == "double" || colDataTypeName == "float" || colDataTypeName == "numeric"))
                {
                    sbSQL += string.Format(", [{0}] = CASE WHEN [{0}] = 0 THEN NULL ELSE [{0}] END", colName);
                }
            }
            if (!string.IsNullOrEmpty(sbSQL))
            {
                // One UPDATE covers all columns; Substring(1) drops the first comma. The table
                // name comes from schemeData.TableName, as set by GetSchemeData.
                DatabaseHelper.ExecuteCommand(db, "UPDATE " + GetTempDatabaseTable(tableName) + " SET " + sbSQL.Substring(1));
            }
        }
        public static void UpdateTrimSpace(string id)
        {
            UpdateTrimSpace(GetSchemeData(id));
        }
        public static void UpdateTrimSpace(DataTable schemeData)
        {
            Database db = DatabaseService.NewDatabase(true);
            string tableName = schemeData.TableName;
            string sbSQL = "";
            string colName = "";
            string colDataTypeName = "";
            foreach (DataRow dr in schemeData.Rows)
            {
                colName = dr["ColumnName"].ToString();
                colDataTypeName = dr["DataTypeName"].ToString();
                // Contains("char") matches char, varchar, nchar and nvarchar columns.
                if (colDataTypeName.Contains("char"))
                {
                    // RTRIM removes trailing spaces only; leading spaces stay.
                    sbSQL += string.Format(", [{0}] = RTRIM([{0}])", colName);
                }
            }
            if (!string.IsNullOrEmpty(sbSQL))
            {
                DatabaseHelper.ExecuteCommand(db, "UPDATE " + GetTempDatabaseTable(tableName) + " SET " + sbSQL.Substring(1));
            }
        }

        #endregion
        /// <summary>
        /// Plain concatenation: id "Sales" and key "_u1" give table "Sales_u1".
        /// </summary>
        public static string GetID(string id, string key)
        {
            if (string.IsNullOrEmpty(key)) return id;
            return id + key;
        }
        public static ReportBase GetReportInstance(string id, string reportDll, string moduleID)
        {
            #region 反射取报表

            string classPath;
            // Without a DLL name the type lives under Torvoza.Report.Server. Example: moduleID
            // "Stock.Daily" gives type "Torvoza.Report.Server.Stock.Daily" in assembly
            // "Torvoza.Report.Server.Stock"; a dot-free moduleID uses assembly
            // "Torvoza.Report.Server".
            if (string.IsNullOrEmpty(reportDll))
            {
                string path;
                if (moduleID.Contains("."))
                    path = "." + moduleID.Substring(0, moduleID.LastIndexOf('.'));
                else
                    path = "";
                moduleID = string.Format("Torvoza.Report.Server.{0}", moduleID);
                reportDll = string.Format("Torvoza.Report.Server{0}", path);
                classPath = string.Format("{0}, {1}", moduleID, reportDll);
            }
            else
            {
                // With a DLL name, a dot-free moduleID is a class inside a namespace named like
                // the DLL: reportDll "A.B" and moduleID "X" give "A.B.X, A.B". A dotted moduleID
                // is taken as a full type name.
                if (!moduleID.Contains('.'))
                    classPath = string.Format("{0}.{1}, {0}", reportDll, moduleID);
                else
                    classPath = string.Format("{0}, {1}", moduleID, reportDll);
            }

            // Type.GetType returns null when the type cannot be resolved, which becomes a
            // not-found error here.
            Type type = System.Type.GetType(classPath);
            if (type == null)
            {
                throw new NotFoundReportException(string.Format("文件[{0}.dll]不存在，或类名[{1}]不正确。", reportDll, moduleID));
            }

            // The "as" cast yields null for a type that is not a ReportBase, which is reported as
            // a rule error.
            ReportBase report = Activator.CreateInstance(type) as ReportBase;
            if (report == null)
            {
                throw new ErrorReportException(string.Format("[{0}]不符合规则。", reportDll));
            }

            #endregion
            // The report keeps its own ID unless a non-empty id is supplied.
            if (!string.IsNullOrEmpty(id)) report.ID = id;
            return report;
        }
        public static void DropReportData(string id)
        {

            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Clear();
            // The existence check makes dropping a missing table a no-op instead of an error.
            if (string.IsNullOrEmpty(TempDatabaseName))
                sbSQL.AppendLine(string.Format("IF EXISTS (SELECT * FROM sys.tables WHERE name = '{0}')", id));
            else
                sbSQL.AppendLine(string.Format("IF EXISTS (SELECT * FROM {0}.sys.tables WHERE name = '{1}')", TempDatabaseName, id));
            sbSQL.AppendLine("    DROP TABLE " + GetTempDatabaseTable(id));
            Database db = DatabaseService.NewDatabase(true);
            DbCommand cmd = db.GetSqlStringCommand(sbSQL.ToString());
            db.ExecuteNonQuery(cmd);
        }
        #region 汇出

        /// <summary>
        /// Writes a report to an .xlsx file and returns its path relative to the application
        /// directory. Steps: prepare the Data folder, read the full data, take totals from the
        /// caller or compute them, read the schema, add pictures if allowed, let a plugin adjust
        /// the tables, then build the workbook.
        /// </summary>
        public static string Export(string id, string key, string reportDll, string moduleID, string userNo, DataSet data, string queryTableID)
        {

            #region 档案路径处理

            string pathName = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
            if (!System.IO.Directory.Exists(pathName))
            {
                System.IO.Directory.CreateDirectory(pathName);
            }
            // Older export files are purged before each new export.
            DeleteTempFile(pathName);
            string fileName = System.IO.Path.Combine("Data", string.Format("{0}_{1}.xlsx", DateTime.Now.ToString("yyyyMMddHHmmss"), id));

            #endregion

            ReportBase report = ReportHelper.GetReportInstance(id, reportDll, moduleID);
            // queryTableID is passed as strAnotherID, so size trimming checks that table rather
            // than the report table.
            DataSet ds = ReportHelper.GetReportDataByPageIndex(report, GetID(id, key), 0, 0, queryTableID);
            DataTable dt;

            // A TotalData table supplied by the caller takes priority over computing totals.
            if (data.Tables.Contains("TotalData"))
                dt = data.Tables["TotalData"];
            else
                dt = ReportHelper.GetTotalData(GetID(id, key), report.ExcludeSummaryField);

            DataTable dtSchema = ReportHelper.GetSchemeData(GetID(id, key));

            List<string> lstExcludeField = new List<string>();

            if (data.Tables.Contains("ExcludeFieldData"))
            {
                // Each row's "data" column holds one field name to leave out of the export.
                lstExcludeField = data.Tables["ExcludeFieldData"].AsEnumerable().Select(r => r.Field<string>("data")).ToList();
            }

            #region 检查权限

            #region 码产图片权限检查
            // Picture export depends on the user's right; when granted, pictures are written into
            // the body table before the workbook is built.
            bool AllowExportPicture = Torvoza.Eip.DAL.Right.IsHaveRight(userNo, "AllowPictureToExcel");
            if (AllowExportPicture)
            {
                Torvoza.Report.Export.GoodsPicture gp = new GoodsPicture();
                gp.WritePictureToDataTable(ds.Tables[0]);
            }
            #endregion

            #endregion

            #region 处理扩展

            PluginManager.PluginManager pManager = new PluginManager.PluginManager()
            {
                PluginPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "bin", "Enhancement")
            };
            ReportServerExtendObject expObj = null;

            // The plugin is looked up only if the Enhancement folder exists, and ExportExtend is
            // called only when the plugin overrides it. It receives the body, totals and schema
            // tables, so it can change them before the export.
            if (System.IO.Directory.Exists(pManager.PluginPath))
            {
                expObj = (ReportServerExtendObject)pManager.GetBaseType(typeof(ReportServerExtendObject).Name);
                if (expObj != null && Torvoza.Common.Dal.ExtendCommon.MethodIsOverridden(expObj, "ExportExtend"))
                {
                    expObj.ExportExtend(id, key, reportDll, moduleID, queryTableID, userNo, data, ds, dt, dtSchema, null);
                }
            }
            #endregion

            Torvoza.Report.Export.ServerAspose export = new Torvoza.Report.Export.ServerAspose()
            {
                FileName = fileName,
                HeaderData = data.Tables["HeaderData"],
                TitleData = data.Tables["TitleData"],
                BodyData = ds.Tables[0],
                TotalData = dt,
                SchemeData = dtSchema,
                ExcludeField = lstExcludeField,
                AllowExportPicture = AllowExportPicture
            };
          
            export.BuildExcel();
            // The file name is read back after BuildExcel rather than returning the local
            // variable.
            return export.FileName;
        }

        private static void DeleteTempFile(string filePath)
        {
            System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(filePath);
            foreach (System.IO.FileInfo file in di.GetFiles("*.xlsx"))
            {
                // Compares dates only: on any day D, files last written on D minus 3 or earlier
                // are deleted, and files from D minus 2 are kept.
                if (file.LastWriteTime.Date <= DateTime.Now.Date.AddDays(-3))
                {
                    System.IO.File.Delete(file.FullName);
                }
            }
        }

        #endregion

        #region 资料筛选栏

        /// <summary>
        /// (DISTINCT) 资料筛选
        /// </summary>
        /// <param name="reportDll">reportDll</param>
        /// <param name="id">报表ID(表名)</param>
        /// <param name="strColumnName">栏位名称</param>
        /// <returns></returns>
        public static DataSet GetColumnFilterDistinct(string reportDll, string id, string strColumnName)
        {
            // Doubling "]" keeps the name valid inside brackets; a null name becomes empty.
            string columnName = (strColumnName ?? string.Empty).Replace("]", "]]");
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Clear();
            sbSQL.AppendLine("SELECT DISTINCT [" + columnName + "] ");
            sbSQL.AppendLine("FROM " + GetTempDatabaseTable(id));
            sbSQL.AppendLine("ORDER BY [" + columnName + "] ASC");
            Database db = DatabaseService.NewDatabase(true);
            DbCommand dbCmd = db.GetSqlStringCommand(sbSQL.ToString());
            return db.ExecuteDataSet(dbCmd);
        }

        /// <summary>
        /// 筛选报表数据
        /// </summary>
        /// <param name="strFilterID">筛选数据暂存表名称</param>
        /// <param name="reportDll">reportDll</param>
        /// <param name="id">报表ID(表名)</param>
        /// <param name="strWhere">筛选条件字符串</param>
        /// <returns>资料总笔数</returns>
        public static int GetFilterData(string reportDll, string id, string strFilterID, string strWhere)
        {
            // 预先删除可能存在的暂存表
            ReportHelper.DropReportData(strFilterID);

            // SELECT INTO creates the filter table with the source's columns, including its old
            // RowNumber. strWhere is inserted as raw SQL, and "1=1" lets it simply be ANDed on.
            StringBuilder sbSQL = new StringBuilder();
            sbSQL.Clear();
            sbSQL.AppendLine("SELECT * ");
            sbSQL.AppendLine("INTO " + GetTempDatabaseTable(strFilterID));
            sbSQL.AppendLine("FROM " + GetTempDatabaseTable(id));
            sbSQL.AppendLine(" WHERE 1=1");
            sbSQL.AppendLine(" AND (" + strWhere + ")");
            Database db = DatabaseService.NewDatabase(true);
            int recordsAffected = DatabaseHelper.ExecuteCommand(db, sbSQL.ToString());
            // When the command reports a negative affected count, the new table's rows are counted
            // directly.
            if (recordsAffected < 0)
                recordsAffected = GetDataRowCount(strFilterID);
            // The copied RowNumber has gaps after filtering; dropping and re-adding it as an
            // identity numbers rows from 1 with no gaps, so paging works on the filtered table.
            DatabaseHelper.ExecuteCommand(db, " ALTER TABLE " + GetTempDatabaseTable(strFilterID) + " DROP COLUMN [RowNumber]");
            DatabaseHelper.ExecuteCommand(db, " ALTER TABLE " + GetTempDatabaseTable(strFilterID) + " ADD [RowNumber] INT IDENTITY(1, 1)");
            return recordsAffected;
        }

        #endregion
    }
}
