/*
 * Reads and writes report column schemes stored in three tables, all keyed by SchemeID: one
 * ReportScheme header row per scheme, its ordered ReportSchemeField rows and its named
 * ReportSchemeData entries. Each scheme belongs to a module and to an owner, which is either one
 * user number or the shared value "Public", and the read methods choose between these owners. The
 * save methods run on one connection and transaction, replace a scheme's fields and data
 * wholesale, and can also keep a Public copy in step. SaveSchemeAndApplyAll then pushes the saved
 * field choice into a fixed list of goods-output modules through UpdateGoodsSchemeForOtherModule
 * and its detail helper. Optional field columns are probed at run time, so the same SQL works on
 * databases with or without them.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Data;
using System.Data.Common;
using System.Data;
using Torvoza.Core;
using Torvoza.Fgs.DAL;
using Torvoza.Eip.DAL;

namespace Torvoza.Report.Server.DAL
{
    /// <summary>
    /// A stateless static data-access class. Each method gets a fresh Database from
    /// DatabaseService, builds its SQL as text and passes caller values as parameters. Results come
    /// back wrapped in ResultDataSet or as a bool or string status. The transactional helpers are
    /// handed the caller's connection and transaction instead of opening their own.
    /// </summary>
    public class ReportScheme
    {
        /// <summary>
        /// Returns one module's schemes for a user, but lets shared schemes take over. When the
        /// IsPublic column exists, the Public-owned schemes are read first, and if any come back
        /// they are returned instead of the user's own. Only when that read is skipped or returns
        /// no rows does the same SQL run again with the user's number. Each row carries
        /// HasSchemeData, which is 1 when the scheme has at least one ReportSchemeData row and NULL
        /// otherwise.
        /// </summary>
        public static ResultDataSet SelectSchemeByModuleIDAndUserNo(string moduleID, string userNo)
        {
            Database db = DatabaseService.NewDatabase();

            StringBuilder sb = new StringBuilder();
            DbCommand cmd = null;

            DataSet ds = null;
            ResultDataSet result = null;

            //是否存在新的“全局”方案
            bool bExistNew = Generic.ExistColumn("ReportScheme", "IsPublic");

            sb.Clear();
            // IsPublic is selected only when the probe found the column. On a database without it
            // the query still runs, and the returned table simply lacks an IsPublic column, so
            // readers of the result have to check for that column before using it.
            sb.AppendFormat("SELECT A.SchemeID, A.SchemeName, A.SchemeDescription, A.ModuleID, A.UserNo, A.IsDefault {0} \n", bExistNew ? ", A.IsPublic" : string.Empty);
            //是否存在明细字段设置（主要用于其他外挂模块的明细字段设置）
            sb.AppendLine(" , (SELECT TOP 1 1 FROM ReportSchemeData CA WHERE CA.SchemeID = A.SchemeID) HasSchemeData ");
            sb.AppendLine("FROM ReportScheme A");
            sb.AppendLine("WHERE A.ModuleID = @ModuleID");
            // A single equality on UserNo means each run returns one owner's schemes only. The
            // parameter bound below decides which owner: Public on the first pass and the caller's
            // user number on the fallback.
            sb.AppendLine("    AND (A.UserNo = @UserNo)");
            // The default scheme comes first (IsDefault DESC), then the rest sort by name, so a
            // caller taking the first row gets the default when one is set.
            sb.AppendLine(" ORDER BY A.IsDefault DESC, A.SchemeName");

            // The Public pass runs only when the IsPublic column exists; without that column this
            // method never reads shared schemes.
            if (bExistNew)
            {
                cmd = db.GetSqlStringCommand(sb.ToString());

                db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, moduleID);
                // The owner literal Public takes the place of the user's number here, so this pass
                // reads shared schemes only, using the same SQL text as the fallback.
                db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, "Public");      //IsPublic

                ds = db.ExecuteDataSet(cmd);

                // A null DataSet or an empty first table leaves result null, and that is what
                // sends control into the personal fallback below. Example: if the module has two
                // Public schemes, those two rows are returned and the user's own schemes are not
                // queried at all.
                if (ds != null && ds.Tables[0].Rows.Count > 0)
                {
                    result = new ResultDataSet { Result = ds };
                }
            }

            if (result == null)
            {
                // A new command is built here instead of reusing the first one, because that
                // command already has its parameters bound to Public.
                cmd = db.GetSqlStringCommand(sb.ToString());

                db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, moduleID);
                db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, userNo);

                // The fallback result is wrapped even when it has no rows, so whenever the queries
                // succeed this method returns a non-null ResultDataSet.
                result = new ResultDataSet { Result = db.ExecuteDataSet(cmd) };
            }

            return result;
        }

        /// <summary>
        /// Unlike SelectSchemeByModuleIDAndUserNo, this merges both owners in one query. The user's
        /// own schemes and the module's Public schemes come back together, default first and then
        /// by name, with neither owner taking precedence.
        /// </summary>
        public static ResultDataSet SelectSchemeListByModuleIDAndUserNo(string moduleID, string userNo)
        {
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();

            //是否存在新的“全局”方案
            bool bExistNew = Generic.ExistColumn("ReportScheme", "IsPublic");

            sb.Clear();
            sb.AppendFormat("SELECT A.SchemeID, A.SchemeName, A.SchemeDescription, A.ModuleID, A.UserNo, A.IsDefault {0} \n", bExistNew ? ", A.IsPublic" : string.Empty);
            //是否存在明细字段设置（主要用于其他外挂模块的明细字段设置）
            sb.AppendLine(" , (SELECT TOP 1 1 FROM ReportSchemeData CA WHERE CA.SchemeID = A.SchemeID) HasSchemeData ");
            sb.AppendLine("FROM ReportScheme A");
            sb.AppendLine("WHERE A.ModuleID = @ModuleID");
            // The Public owner is a literal in the SQL while the user number is a parameter. A
            // user whose number is the text Public sees each shared scheme once, because both
            // tests match the same rows.
            sb.AppendLine("    AND (A.UserNo = @UserNo OR A.UserNo = 'Public')");
            sb.AppendLine(" ORDER BY A.IsDefault DESC, A.SchemeName");

            DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, moduleID);
            db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, userNo);

            ResultDataSet result = new ResultDataSet
            {
                Result = db.ExecuteDataSet(cmd)
            };

            return result;
        }

        public static ResultDataSet SelectSchemeFieldBySchemeID(string schemeID)
        {
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();

            // Area is selected only when ReportSchemeField has that column, so the returned field
            // table gains an Area column only on databases that store it.
            bool bExistArea = Generic.ExistColumn("ReportSchemeField", "Area");
            string areaColumns = "";    //默认为空，不查询
            if (bExistArea)
            {
                areaColumns = ", Area";
            }

            sb.Clear();
            // Only SchemeID, FieldName, OrderIndex and possibly Area are read back; the FieldID
            // and IsMust values that the save methods can write are not returned by this query.
            sb.AppendLine(string.Format("SELECT SchemeID, FieldName, OrderIndex {0}", areaColumns)); //打印打表签区域指定
            sb.AppendLine("FROM ReportSchemeField");
            sb.AppendLine("WHERE SchemeID = @SchemeID");
            // The semicolon ends the first statement, and the batch returns its two result sets in
            // order. That is why the tables are addressed below by position 0 and 1.
            sb.AppendLine("ORDER BY OrderIndex;");
            sb.AppendLine("SELECT SchemeID, Name, Data");
            sb.AppendLine("FROM ReportSchemeData A");
            sb.AppendLine("WHERE SchemeID = @SchemeID");

            DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);

            DataSet ds = db.ExecuteDataSet(cmd);
            // Renaming the positional tables gives callers stable names. These are the same names
            // that SaveScheme and the SaveAs methods look up in the DataSet they receive, so a
            // loaded scheme can be handed back for saving.
            ds.Tables[0].TableName = "ReportSchemeField";
            ds.Tables[1].TableName = "ReportSchemeData";

            ResultDataSet result = new ResultDataSet { Result = ds };

            return result;
        }

        /// <summary>
        /// Returns the fields of every scheme with the given name, whatever its module or owner,
        /// matched through EXISTS against ReportScheme. If two schemes share the name, their rows
        /// come back mixed and ordered by OrderIndex alone, and SchemeID is the only column that
        /// tells them apart.
        /// </summary>
        public static ResultDataSet SelectSchemeFieldBySchemeName(string schemeName)
        {
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();

            sb.Clear();
            sb.AppendLine("SELECT SchemeID, FieldName, OrderIndex");
            sb.AppendLine("FROM ReportSchemeField A");
            sb.AppendLine("WHERE EXISTS (SELECT 1 FROM ReportScheme");
            sb.AppendLine("              WHERE SchemeID = A.SchemeID");
            sb.AppendLine("                 AND SchemeName = @SchemeName");
            sb.AppendLine("             )");
            sb.AppendLine("ORDER BY OrderIndex");

            DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(cmd, "@SchemeName", DbType.AnsiString, schemeName);

            ResultDataSet result = new ResultDataSet { Result = db.ExecuteDataSet(cmd) };

            return result;
        }

        /// <summary>
        /// Makes one scheme the default among all the schemes a user can see in a module. Both
        /// statements go in one batch without an explicit transaction, and the method returns true
        /// whenever no exception is thrown.
        /// </summary>
        public static bool SetDefaultScheme(string moduleID, string userNo, string schemeID)
        {
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();

            sb.Clear();
            // The clear has to run first, because running it after the set would wipe the flag
            // just written. It covers the user's schemes and the module's Public ones. Example:
            // with user schemes A and B, Public scheme P and P as default, calling with B sets all
            // three to 0 and then sets B to 1.
            sb.AppendLine("UPDATE ReportScheme SET IsDefault = 0 WHERE ModuleID = @ModuleID AND (UserNo = @UserNo OR UserNo = 'Public');");
            // The set is keyed by SchemeID alone, so the chosen scheme gets the flag even if it
            // belongs to a different module or owner than the ones cleared above.
            sb.AppendLine("UPDATE ReportScheme SET IsDefault = 1 WHERE SchemeID = @SchemeID;");
            DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, userNo);
            db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, moduleID);
            db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);
            db.ExecuteNonQuery(cmd);

            return true;
        }

        /// <summary>
        /// Checks only the user's own schemes in the module for an exact name; Public schemes with
        /// the same name are not counted. The SQL always returns exactly one row, holding 1 or 0.
        /// </summary>
        public static bool ExistsBySchemeName(string schemeName, string moduleID, string userNo)
        {
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();

            sb.Clear();
            sb.AppendLine("IF EXISTS (SELECT 1");
            sb.AppendLine("           FROM ReportScheme");
            sb.AppendLine("           WHERE ModuleID = @ModuleID");
            // The match needs the same module, the same owner value and the same name. How letter
            // case is compared is left to the database collation.
            sb.AppendLine("                 AND UserNo = @UserNo");
            sb.AppendLine("                 AND SchemeName = @SchemeName");
            sb.AppendLine("           )");
            sb.AppendLine("     SELECT 1");
            sb.AppendLine("ELSE");
            sb.AppendLine("     SELECT 0");

            DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(cmd, "@SchemeName", DbType.AnsiString, schemeName);
            db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, moduleID);
            db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, userNo);

            // The SQL literals 1 and 0 come back as int, so the unboxing cast holds, and the
            // result is true exactly when a matching row exists.
            return (int)db.ExecuteScalar(cmd) == 1;
        }

        /// <summary>
        /// Removes one scheme completely. The child rows in ReportSchemeData and ReportSchemeField
        /// go before the header row, so no detail row is left behind for a SchemeID whose header is
        /// gone. The method returns true whenever no exception is thrown, including when nothing
        /// matched.
        /// </summary>
        public static bool DeleteBySchemeID(string schemeID)
        {
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();

            sb.Clear();
            sb.AppendLine("DELETE ReportSchemeData WHERE SchemeID = @SchemeID");
            sb.AppendLine("DELETE ReportSchemeField WHERE SchemeID = @SchemeID");
            sb.AppendLine("DELETE ReportScheme WHERE SchemeID = @SchemeID");

            DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);
            db.ExecuteNonQuery(cmd);

            return true;
        }

        /// <summary>
        /// Changes only the header name and does not check for a clashing name; callers can test
        /// that first with ExistsBySchemeName. The method returns true whenever no exception is
        /// thrown, even if no row matched.
        /// </summary>
        public static bool RenameSchemeNameBySchemeID(string schemeID, string schemeName)
        {
            Database db = DatabaseService.NewDatabase();

            DbCommand cmd = db.GetSqlStringCommand("UPDATE ReportScheme SET SchemeName = @SchemeName WHERE SchemeID = @SchemeID");
            db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);
            db.AddInParameter(cmd, "@SchemeName", DbType.AnsiString, schemeName);
            db.ExecuteNonQuery(cmd);
            return true;
        }

        /// <summary>
        /// Overwrites an existing scheme's fields and extra data from schemeData inside one
        /// transaction. The DataSet must carry a ReportSchemeField table. An optional FilterData
        /// table passes the acting user and the share flag, and an optional ReportSchemeData table
        /// passes extra entries. For a user with the public-scheme right, the module's Public
        /// scheme is replaced first, and the target SchemeID may be redirected to that user's own
        /// scheme. Any exception rolls back every step and is rethrown.
        /// </summary>
        public static bool SaveScheme(string schemeID, DataSet schemeData)
        {
            Database db = DatabaseService.NewDatabase();

            using (DbConnection conn = db.CreateConnection())
            {
                DbTransaction trans = null;

                try
                {
                    conn.Open();
                    // Everything after this point, including DeleteByModuleID and the private
                    // SaveAsScheme, runs on this connection and transaction, so a failure anywhere
                    // undoes the whole save.
                    trans = conn.BeginTransaction();

                    #region 存储方案，存储到全局或者个人（采用的新模式）
                    StringBuilder sb = new StringBuilder();
                    string strUserNo = string.Empty;
                    bool bSaveToSchemeGoodsPublic = false;  //是否是共享全局的货品字段选择应用
                    bool bCanSaveToSchemeGoodsPublic = false;   //当前操作用户权限，是否有权限修改全局方案
                    string sSchemeName = string.Empty;        //方案名称
                    string sModuleID = string.Empty;        //模块ID
                    DataTable dtFilter = null;

                    // FilterData is optional. Without it the acting user stays empty, the whole
                    // Public and personal block below is skipped, and only the field and data
                    // replacement runs.
                    if (schemeData.Tables.Contains("FilterData"))
                        dtFilter = schemeData.Tables["FilterData"];

                    //读取传来的是否是共享全局
                    if (dtFilter != null && dtFilter.Rows.Count > 0)
                    {
                        // FilterData is read as key and value rows: FilterID names the setting and
                        // FilterValue holds it, compared case-insensitively after trimming. Only
                        // CurrentUserID and SaveToSchemeGoodsPublic are used, other keys are
                        // ignored, and a later row with the same key overwrites an earlier one.
                        foreach (DataRow drRow in dtFilter.Rows)
                        {
                            if (ConvertService.ConvertToString(drRow["FilterID"]).Trim().Equals("CurrentUserID", StringComparison.InvariantCultureIgnoreCase))
                                strUserNo = ConvertService.ConvertToString(drRow["FilterValue"]).Trim();
                            else if (ConvertService.ConvertToString(drRow["FilterID"]).Trim().Equals("SaveToSchemeGoodsPublic", StringComparison.InvariantCultureIgnoreCase))
                                bSaveToSchemeGoodsPublic = ConvertService.ConvertToBool(drRow["FilterValue"]);
                        }

                        //检查当前操作用户权限
                        bCanSaveToSchemeGoodsPublic = Right.IsHaveRight(strUserNo, "BillSchemeGoodsPublicAuthority");
                    }

                    //根据当前用户权限，存储相应的
                    if (strUserNo.Length > 0)
                    {
                        // The Public scheme is touched only when the user named in FilterData
                        // holds the BillSchemeGoodsPublicAuthority right. Users without that right
                        // save straight into schemeID as given, and the header row is left
                        // unchanged.
                        if (bCanSaveToSchemeGoodsPublic)
                        {
                            //查共享SchemeName和ModuleID
                            DataTable dtSchemeGoodsPublic = Generic.SelectTableDataByID("ReportScheme", "SchemeName, ModuleID", "SchemeID", schemeID);
                            // The name and module are read through Generic.SelectTableDataByID,
                            // which is not given this connection or transaction. If the SchemeID
                            // has no header row, sSchemeName and sModuleID stay empty, and the
                            // Public delete and copy below run with an empty module.
                            if (dtSchemeGoodsPublic != null && dtSchemeGoodsPublic.Rows.Count > 0)
                            {
                                sSchemeName = ConvertService.ConvertToString(dtSchemeGoodsPublic.Rows[0]["SchemeName"]).Trim();
                                //是否是全局标示
                                if (bSaveToSchemeGoodsPublic)
                                {
                                    // The marker in the stored name is switched to match the share
                                    // flag. When sharing, a name containing the plain marker gets
                                    // the global suffix inserted after it, unless the global form
                                    // is already present; that check stops the suffix from
                                    // doubling on a second save. When not sharing, the global form
                                    // is turned back into the plain marker, and names without it
                                    // stay unchanged.
                                    if (!sSchemeName.Contains("货品字段选择全局方案"))
                                        sSchemeName = sSchemeName.Replace("货品字段选择", "货品字段选择全局方案");
                                }
                                else
                                    sSchemeName = sSchemeName.Replace("货品字段选择全局方案", "货品字段选择");

                                sModuleID = ConvertService.ConvertToString(dtSchemeGoodsPublic.Rows[0]["ModuleID"]).Trim();
                            }

                            //存储到全局上去
                            DeleteByModuleID(conn, trans, sModuleID, "Public");
                            // DeleteByModuleID just above has already removed one Public scheme of
                            // the module, whatever the flag says. A new Public copy is made here
                            // only when sharing is requested; it gets a fresh SchemeID, the
                            // adjusted name, is not the default, and holds the incoming fields and
                            // data.
                            if (bSaveToSchemeGoodsPublic)
                                //存到共享模式之中时，建立一份全局的方案
                                SaveAsScheme(conn, trans, sSchemeName, sModuleID, "Public", false, schemeData);

                            //检查个人存储记录
                            DbCommand cmd = db.GetSqlStringCommand("SELECT Count(1) FROM ReportScheme WHERE SchemeID = @SchemeID");
                            db.AddInParameter(cmd, "SchemeID", DbType.AnsiString, schemeID);
                            cmd.Connection = conn;
                            cmd.Transaction = trans;
                            // If schemeID no longer has a header row, the save has to land on a
                            // personal scheme instead; one way this happens is when schemeID was
                            // the Public scheme that DeleteByModuleID just removed. The count runs
                            // inside the transaction, so it sees that delete.
                            if (ConvertService.ConvertToInt(cmd.ExecuteScalar()) == 0)
                            {
                                string sUpdateSchemeId = string.Empty;
                                DataTable dtUserSchemeGoods = null;
                                DataRow[] drCheckDefault = null;

                                //检查个人下是否存在默认设置
                                cmd = db.GetSqlStringCommand("SELECT * FROM ReportScheme WHERE UserNo = @UserNo AND ModuleID = @ModuleID ");
                                db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, strUserNo);
                                db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, sModuleID);
                                cmd.Connection = conn;
                                cmd.Transaction = trans;
                                // The user's schemes for this module are read through
                                // ExecuteDataSet with the transaction, so the read joins the open
                                // transaction and sees its uncommitted changes.
                                dtUserSchemeGoods = db.ExecuteDataSet(cmd, trans).Tables[0];

                                if (dtUserSchemeGoods != null && dtUserSchemeGoods.Rows.Count > 0)
                                {
                                    // The target is the user's default scheme when one has
                                    // IsDefault = 1, otherwise the first row returned. Example:
                                    // rows S1 (not default) and S2 (default) pick S2; if neither
                                    // is default, S1 is picked.
                                    drCheckDefault = dtUserSchemeGoods.Select("IsDefault = 1");
                                    if (drCheckDefault.Length != 0)
                                        sUpdateSchemeId = ConvertService.ConvertToString(drCheckDefault[0]["SchemeID"]);
                                    else
                                        sUpdateSchemeId = ConvertService.ConvertToString(dtUserSchemeGoods.Rows[0]["SchemeID"]);
                                }

                                // No personal scheme exists for this module, so a header is
                                // created under the original schemeID with the adjusted name, and
                                // the fields and data written below attach to it.
                                if (sUpdateSchemeId.Length == 0)
                                {
                                    #region 个人设置没有该模块的记录，保存
                                    sb.Clear();
                                    sb.AppendLine("INSERT INTO ReportScheme (SchemeID, SchemeName, ModuleID, UserNo, IsDefault)");
                                    sb.AppendLine(" VALUES (@SchemeID, @SchemeName, @ModuleID, @UserNo, @IsDefault)");
                                    cmd = db.GetSqlStringCommand(sb.ToString());
                                    cmd.Connection = conn;
                                    cmd.Transaction = trans;
                                    db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);
                                    db.AddInParameter(cmd, "@SchemeName", DbType.AnsiString, sSchemeName);
                                    db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, sModuleID);
                                    db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, strUserNo);
                                    // A header created on this path is never the default, whatever
                                    // default flag the scheme being saved had before.
                                    db.AddInParameter(cmd, "@IsDefault", DbType.Boolean, false);  //是否默认显示
                                    cmd.ExecuteNonQuery();
                                    #endregion
                                }
                                else
                                {
                                    #region 个人设置有该模块记录，修改个人指向的方案ID
                                    // Redirecting schemeID here makes every later delete and
                                    // insert in this method work on the user's chosen scheme. That
                                    // scheme's header keeps its old name and default flag.
                                    schemeID = sUpdateSchemeId;
                                    #endregion
                                }
                            }
                        }
                    }
                    #endregion

                    // Fields are replaced, not merged: every existing field row of the target is
                    // deleted before the incoming rows are inserted, so a field missing from the
                    // caller's table disappears from the scheme.
                    DbCommand aCmd = db.GetSqlStringCommand("DELETE FROM ReportSchemeField WHERE SchemeID = @SchemeID");
                    aCmd.Connection = conn;
                    aCmd.Transaction = trans;
                    db.AddInParameter(aCmd, "@SchemeID", DbType.AnsiString, schemeID);
                    aCmd.ExecuteNonQuery();

                    //存储字段
                    bool bExistArea = Fgs.DAL.Generic.ExistColumn("ReportSchemeField", "Area");
                    string areaColumns = "";    //默认为空，不查询
                    string areaValues = "";      //默认为空，不查询

                    // An optional column joins the INSERT only when both the database table and
                    // the incoming ReportSchemeField table have it. Example: with Area and IsMust
                    // present and FieldID absent, the column tail is ", Area, IsMust" and the
                    // value tail is ", @Area, @IsMust".
                    if (bExistArea && schemeData.Tables["ReportSchemeField"].Columns.Contains("Area"))
                    {
                        areaColumns = ", Area";
                        areaValues = ", @Area";
                    }

                    //存储表存区域及指定表签模板功能
                    bool existFieldID = Fgs.DAL.Generic.ExistColumn("ReportSchemeField", "FieldID");
                    // FieldID and IsMust are appended after Area, so among the columns present the
                    // INSERT always lists them in the order Area, FieldID, IsMust.
                    if (existFieldID && schemeData.Tables["ReportSchemeField"].Columns.Contains("FieldID"))
                    {
                        areaColumns += ", FieldID";
                        areaValues += ", @FieldID";
                    }

                    bool existIsMust = Fgs.DAL.Generic.ExistColumn("ReportSchemeField", "IsMust");
                    if (existIsMust && schemeData.Tables["ReportSchemeField"].Columns.Contains("IsMust"))
                    {
                        areaColumns += ", IsMust";
                        areaValues += ", @IsMust";
                    }

                    sb.Clear();
                    // The column list and the value list are built from matching tails, so they
                    // always have the same length.
                    sb.AppendLine(string.Format(
                        "INSERT INTO ReportSchemeField (SchemeID, FieldName, OrderIndex {0})",
                        areaColumns));
                    sb.AppendLine(string.Format(" VALUES (@SchemeID, @FieldName, @OrderIndex {0})", areaValues));

                    // Each row gets its own command, which keeps each row's parameter set
                    // separate. An empty field table leaves the scheme with no fields after the
                    // delete above.
                    foreach (DataRow dr in schemeData.Tables["ReportSchemeField"].Rows)
                    {
                        aCmd = db.GetSqlStringCommand(sb.ToString());
                        aCmd.Connection = conn;
                        aCmd.Transaction = trans;

                        db.AddInParameter(aCmd, "@SchemeID", DbType.AnsiString, schemeID);
                        db.AddInParameter(aCmd, "@FieldName", DbType.AnsiString, dr["FieldName"]);
                        // OrderIndex, and the optional Area and IsMust, are converted and sent as
                        // 16-bit integers, so their values must fit the Int16 range. FieldName is
                        // passed through from the row without conversion.
                        db.AddInParameter(aCmd, "@OrderIndex", DbType.Int16, ConvertService.ConvertToInt(dr["OrderIndex"]));

                        // This is the same two-part condition used when the SQL was built.
                        // Changing one without the other would leave a placeholder with no
                        // parameter, or a parameter with no placeholder.
                        if (bExistArea && schemeData.Tables["ReportSchemeField"].Columns.Contains("Area"))
                            db.AddInParameter(aCmd, "@Area", DbType.Int16, ConvertService.ConvertToInt(dr["Area"]));

                        if (existFieldID && schemeData.Tables["ReportSchemeField"].Columns.Contains("FieldID"))
                            db.AddInParameter(aCmd, "@FieldID", DbType.AnsiString, ConvertService.ConvertToString(dr["FieldID"]));

                        if (existIsMust && schemeData.Tables["ReportSchemeField"].Columns.Contains("IsMust"))
                            db.AddInParameter(aCmd, "@IsMust", DbType.Int16, ConvertService.ConvertToInt(dr["IsMust"]));

                        aCmd.ExecuteNonQuery();

                    }

                    // Extra data is cleared even when no ReportSchemeData table is supplied, so a
                    // save without that table leaves the scheme with no extra data.
                    aCmd = db.GetSqlStringCommand("DELETE FROM ReportSchemeData WHERE SchemeID = @SchemeID");
                    aCmd.Connection = conn;
                    aCmd.Transaction = trans;
                    db.AddInParameter(aCmd, "@SchemeID", DbType.AnsiString, schemeID);
                    aCmd.ExecuteNonQuery();

                    //存储方案附加数据（主要用于报表的方案存储条件）
                    if (schemeData.Tables.Contains("ReportSchemeData"))
                    {
                        sb.Clear();
                        sb.AppendLine("INSERT INTO ReportSchemeData (SchemeID, Name, Data)");
                        sb.AppendLine(" VALUES (@SchemeID, @Name, @Data)");

                        foreach (DataRow dr in schemeData.Tables["ReportSchemeData"].Rows)
                        {
                            aCmd = db.GetSqlStringCommand(sb.ToString());
                            aCmd.Connection = conn;
                            aCmd.Transaction = trans;

                            db.AddInParameter(aCmd, "@SchemeID", DbType.AnsiString, schemeID);
                            db.AddInParameter(aCmd, "@Name", DbType.AnsiString, dr["Name"]);
                            db.AddInParameter(aCmd, "@Data", DbType.String, dr["Data"]);
                            aCmd.ExecuteNonQuery();
                        }
                    }

                    // The commit happens only after the header, field and data steps have all run
                    // without an exception.
                    trans.Commit();

                    return true;
                }
                catch (Exception)
                {
                    // trans is null only if Open or BeginTransaction itself threw. For any later
                    // failure the partial work is rolled back before the original exception is
                    // rethrown.
                    if (trans != null)
                        trans.Rollback();

                    throw;
                }
            }
        }

        /// <summary>
        /// Creates a brand-new scheme under a fresh GUID from schemeData and returns that GUID. It
        /// runs entirely on the caller's connection and transaction and never commits, so its rows
        /// appear only when the caller commits. The optional-column handling, field inserts and
        /// data inserts follow the same rules as in SaveScheme.
        /// </summary>
        private static string SaveAsScheme(DbConnection conn, DbTransaction trans, string schemeName, string moduleID, string userNo, bool isDefault, DataSet schemeData)
        {
            Database db = DatabaseService.NewDatabase();

            // Each call makes a new GUID, so repeated calls create separate schemes. Nothing here
            // removes an older scheme with the same name, module or owner.
            string newSchemeID = Guid.NewGuid().ToString();
            StringBuilder sb = new StringBuilder();

            sb.Clear();
            sb.AppendLine("INSERT INTO ReportScheme (SchemeID, SchemeName, ModuleID, UserNo, IsDefault)");
            sb.AppendLine(" VALUES (@SchemeID, @SchemeName, @ModuleID, @UserNo, @IsDefault)");

            DbCommand cmd = db.GetSqlStringCommand(sb.ToString());

            cmd.Connection = conn;
            cmd.Transaction = trans;
            db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, newSchemeID);
            db.AddInParameter(cmd, "@SchemeName", DbType.AnsiString, schemeName);
            db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, moduleID);
            db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, userNo);
            // isDefault is written as given. This method does not clear the default flag on the
            // owner's other schemes the way SetDefaultScheme does.
            db.AddInParameter(cmd, "@IsDefault", DbType.Boolean, isDefault);
            cmd.ExecuteNonQuery();

            // Optional columns are probed through Fgs.DAL.Generic by full name. Each one is used
            // only when the incoming field table also has it, which keeps the column list, the
            // value list and the per-row parameters in step.
            bool bExistArea = Fgs.DAL.Generic.ExistColumn("ReportSchemeField", "Area");
            string areaColumns = "";    //默认为空，不查询
            string areaValues = "";      //默认为空，不查询
            if (bExistArea && schemeData.Tables["ReportSchemeField"].Columns.Contains("Area"))
            {
                areaColumns = ", Area";
                areaValues = ", @Area";
            }

            bool existFieldID = Fgs.DAL.Generic.ExistColumn("ReportSchemeField", "FieldID");
            if (existFieldID && schemeData.Tables["ReportSchemeField"].Columns.Contains("FieldID"))
            {
                areaColumns += ", FieldID";
                areaValues += ", @FieldID";
            }

            bool existIsMust = Fgs.DAL.Generic.ExistColumn("ReportSchemeField", "IsMust");
            if (existIsMust && schemeData.Tables["ReportSchemeField"].Columns.Contains("IsMust"))
            {
                areaColumns += ", IsMust";
                areaValues += ", @IsMust";
            }

            sb.Clear();
            sb.AppendLine(string.Format(
                "INSERT INTO ReportSchemeField (SchemeID, FieldName, OrderIndex {0})",
                areaColumns));
            sb.AppendLine(string.Format(" VALUES (@SchemeID, @FieldName, @OrderIndex {0})", areaValues));

            // Field rows are copied in the order of the incoming table and keep their own
            // OrderIndex values. The required ReportSchemeField table is indexed directly, so if
            // it is absent an exception is thrown and the caller's catch rolls everything back.
            foreach (DataRow dr in schemeData.Tables["ReportSchemeField"].Rows)
            {
                cmd = db.GetSqlStringCommand(sb.ToString());

                cmd.Connection = conn;
                cmd.Transaction = trans;
                db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, newSchemeID);
                db.AddInParameter(cmd, "@FieldName", DbType.AnsiString, dr["FieldName"]);
                db.AddInParameter(cmd, "@OrderIndex", DbType.Int16, ConvertService.ConvertToInt(dr["OrderIndex"]));

                if (bExistArea && schemeData.Tables["ReportSchemeField"].Columns.Contains("Area"))
                    db.AddInParameter(cmd, "@Area", DbType.Int16, ConvertService.ConvertToInt(dr["Area"]));

                if (existFieldID && schemeData.Tables["ReportSchemeField"].Columns.Contains("FieldID"))
                    db.AddInParameter(cmd, "@FieldID", DbType.AnsiString, ConvertService.ConvertToString(dr["FieldID"]));

                if (existIsMust && schemeData.Tables["ReportSchemeField"].Columns.Contains("IsMust"))
                    db.AddInParameter(cmd, "@IsMust", DbType.Int16, ConvertService.ConvertToInt(dr["IsMust"]));

                cmd.ExecuteNonQuery();
            }

            cmd = db.GetSqlStringCommand("DELETE FROM ReportSchemeData WHERE SchemeID = @SchemeID");
            cmd.Connection = conn;
            cmd.Transaction = trans;
            db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, newSchemeID);
            cmd.ExecuteNonQuery();


            // ReportSchemeData is optional; without it the new scheme gets no extra data.
            if (schemeData.Tables.Contains("ReportSchemeData"))
            {
                sb.Clear();
                sb.AppendLine("INSERT INTO ReportSchemeData (SchemeID, Name, Data)");
                sb.AppendLine(" VALUES (@SchemeID, @Name, @Data)");
                foreach (DataRow dr in schemeData.Tables["ReportSchemeData"].Rows)
                {
                    cmd = db.GetSqlStringCommand(sb.ToString());

                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, newSchemeID);
                    db.AddInParameter(cmd, "@Name", DbType.AnsiString, dr["Name"]);
                    db.AddInParameter(cmd, "@Data", DbType.String, dr["Data"]);
                    cmd.ExecuteNonQuery();
                }
            }

            // Callers use the returned ID; the public SaveAsScheme uses it to decide between
            // commit and rollback.
            return newSchemeID;
        }

        /// <summary>
        /// 另存为
        /// </summary>
        /// <param name="schemeName"></param>
        /// <param name="moduleID"></param>
        /// <param name="userNo"></param>
        /// <param name="isDefault"></param>
        /// <param name="schemeData"></param>
        /// <returns></returns>
        public static string SaveAsScheme(string schemeName, string moduleID, string userNo, bool isDefault, DataSet schemeData)
        {
            // The entry point for save-as. It writes schemeData as a new personal scheme and, when
            // the acting user has the right and asked to share, also as a new Public scheme, both
            // in one transaction. It returns the new personal SchemeID; on an exception the
            // transaction is rolled back and the exception rethrown.
            Database db = DatabaseService.NewDatabase();
            string newSchemeID = string.Empty;

            using (DbConnection conn = db.CreateConnection())
            {
                DbTransaction trans = null;

                try
                {
                    conn.Open();

                    #region 保存到全局上
                    DataTable dtFilter = null;
                    DbCommand cmd = null;
                    string strUserNo = string.Empty;      //当前操作员
                    bool bSaveToSchemeGoodsPublic = false;  //是否是共享全局的货品字段选择应用
                    bool bCanSaveToSchemeGoodsPublic = false;   //当前操作用户权限，是否有权限修改全局方案
                    string sPublicSchemeName = string.Empty;    //全局方案名称

                    // As in SaveScheme, FilterData is optional; without it neither flag is set and
                    // only the personal copy is written.
                    if (schemeData.Tables.Contains("FilterData"))
                        dtFilter = schemeData.Tables["FilterData"];

                    //读取传来的是否是共享全局
                    if (dtFilter != null && dtFilter.Rows.Count > 0)
                    {
                        // The key and value reading matches SaveScheme: CurrentUserID names the
                        // user for the right check, SaveToSchemeGoodsPublic carries the share
                        // request, and the last matching row wins.
                        foreach (DataRow drRow in dtFilter.Rows)
                        {
                            if (ConvertService.ConvertToString(drRow["FilterID"]).Trim().Equals("CurrentUserID", StringComparison.InvariantCultureIgnoreCase))
                                strUserNo = ConvertService.ConvertToString(drRow["FilterValue"]).Trim();
                            else if (ConvertService.ConvertToString(drRow["FilterID"]).Trim().Equals("SaveToSchemeGoodsPublic", StringComparison.InvariantCultureIgnoreCase))
                                bSaveToSchemeGoodsPublic = ConvertService.ConvertToBool(drRow["FilterValue"]);
                        }

                        //检查当前操作用户权限
                        bCanSaveToSchemeGoodsPublic = Right.IsHaveRight(strUserNo, "BillSchemeGoodsPublicAuthority");
                    }

                    // The transaction begins only after FilterData has been read and the right
                    // checked; those steps write nothing, so nothing before this point needs
                    // undoing.
                    trans = conn.BeginTransaction();

                    // Both conditions are required: the request's share flag and the acting user's
                    // right. Unlike SaveScheme, no existing Public scheme is deleted here, so each
                    // shared save-as adds another Public scheme to the module.
                    if (bSaveToSchemeGoodsPublic && bCanSaveToSchemeGoodsPublic)
                    {
                        //存储到共享上
                        if (!schemeName.Contains("货品字段选择全局方案"))
                            sPublicSchemeName = schemeName.Replace("货品字段选择", "货品字段选择全局方案");
                        else
                            sPublicSchemeName = schemeName;

                        // The shared copy's name gets the global suffix after the marker unless
                        // the name already holds the global form; a name without the marker is
                        // stored unchanged. This copy is saved as non-default, whatever isDefault
                        // says.
                        SaveAsScheme(conn, trans, sPublicSchemeName, moduleID, "Public", false, schemeData);
                    }

                    // The personal copy uses the caller's name, user number and default flag
                    // unchanged. The userNo parameter, not the CurrentUserID in FilterData, sets
                    // its owner.
                    newSchemeID = SaveAsScheme(conn, trans, schemeName, moduleID, userNo, isDefault, schemeData);
                    #endregion

                    // The transaction commits when the personal copy produced an ID and rolls back
                    // otherwise; the ID is returned in both cases.
                    if (newSchemeID.Length > 0) //存储成功
                        trans.Commit();
                    else
                        trans.Rollback(); //取消

                    return newSchemeID;
                }
                catch (Exception)
                {
                    newSchemeID = string.Empty;
                    if (trans != null)
                        trans.Rollback();

                    throw;
                }
            }
        }

        /// <summary>
        /// 保存选定方案、并按修改后的字段在其他模块全部应用（全局应用模式）
        /// </summary>
        /// <param name="schemeID">方案ID</param>
        /// <param name="schemeName">方案名称</param>
        /// <param name="moduleID">模块ID</param>
        /// <param name="userNo">操作员</param>
        /// <param name="isDefault">是否默认</param>
        /// <param name="schemeData">传来的数据</param>
        /// <returns>成功返回方案ID，失败返回空字符串。</returns>
        public static string SaveSchemeAndApplyAll(string schemeID, string schemeName, string moduleID, string userNo, bool isDefault, DataSet schemeData)
        {
            // Saves a personal scheme and then copies its field choice into the other goods-output
            // modules, all in one transaction. The steps run in order: resolve the Public copy,
            // settle which SchemeID to write, rewrite that scheme's header, fields and data, then
            // call UpdateGoodsSchemeForOtherModule, which reads back the fields just written. It
            // returns the SchemeID written, or an empty string after a rollback; exceptions roll
            // back and are rethrown.
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();
            using (DbConnection conn = db.CreateConnection())
            {
                DbTransaction trans = null;

                try
                {
                    conn.Open();
                    trans = conn.BeginTransaction();

                    // A blank schemeID turns the call into a create: a new GUID is used, and
                    // because no header has that ID yet, the lookup below falls back to the passed
                    // name and module.
                    if (string.IsNullOrWhiteSpace(schemeID)) schemeID = Guid.NewGuid().ToString();

                    #region 存储方案，存储到全局或者个人（采用的新模式）
                    DbCommand cmd;
                    string strUserNo = string.Empty;      //当前操作员
                    bool bSaveToSchemeGoodsPublic = false;  //是否是共享全局的货品字段选择应用
                    bool bCanSaveToSchemeGoodsPublic = false;   //当前操作用户权限，是否有权限修改全局方案
                    string sSchemeName = string.Empty;        //方案名称
                    string sModuleID = string.Empty;        //模块ID
                    DataTable dtFilter = null;

                    // FilterData is read as in SaveScheme. CurrentUserID drives the right check
                    // and the personal lookup, while the header written later uses the userNo
                    // parameter.
                    if (schemeData.Tables.Contains("FilterData"))
                        dtFilter = schemeData.Tables["FilterData"];

                    //读取传来的是否是共享全局
                    if (dtFilter != null && dtFilter.Rows.Count > 0)
                    {
                        foreach (DataRow drRow in dtFilter.Rows)
                        {
                            if (ConvertService.ConvertToString(drRow["FilterID"]).Trim().Equals("CurrentUserID", StringComparison.InvariantCultureIgnoreCase))
                                strUserNo = ConvertService.ConvertToString(drRow["FilterValue"]).Trim();
                            else if (ConvertService.ConvertToString(drRow["FilterID"]).Trim().Equals("SaveToSchemeGoodsPublic", StringComparison.InvariantCultureIgnoreCase))
                                bSaveToSchemeGoodsPublic = ConvertService.ConvertToBool(drRow["FilterValue"]);
                        }

                        //检查当前操作用户权限
                        bCanSaveToSchemeGoodsPublic = Right.IsHaveRight(strUserNo, "BillSchemeGoodsPublicAuthority");
                    }

                    //根据当前用户权限，存储相应的
                    if (strUserNo.Length > 0)
                    {
                        if (bCanSaveToSchemeGoodsPublic)
                        {
                            //查共享SchemeName和ModuleID
                            DataTable dtSchemeGoodsPublic = Generic.SelectTableDataByID("ReportScheme", "SchemeName, ModuleID", "SchemeID", schemeID);
                            // When the scheme exists, its stored name and module drive the Public
                            // copy, with the marker switched as in SaveScheme. Otherwise the
                            // passed schemeName and moduleID are used as given, with no marker
                            // adjustment.
                            if (dtSchemeGoodsPublic != null && dtSchemeGoodsPublic.Rows.Count > 0)
                            {
                                sSchemeName = ConvertService.ConvertToString(dtSchemeGoodsPublic.Rows[0]["SchemeName"]).Trim();
                                //是否是全局标示
                                if (bSaveToSchemeGoodsPublic)
                                {
                                    if (!sSchemeName.Contains("货品字段选择全局方案"))
                                        sSchemeName = sSchemeName.Replace("货品字段选择", "货品字段选择全局方案");
                                }
                                else
                                    sSchemeName = sSchemeName.Replace("货品字段选择全局方案", "货品字段选择");

                                sModuleID = ConvertService.ConvertToString(dtSchemeGoodsPublic.Rows[0]["ModuleID"]).Trim();
                            }
                            else
                            {
                                sSchemeName = schemeName;
                                sModuleID = moduleID;
                            }
                            //存储到全局上去
                            DeleteByModuleID(conn, trans, sModuleID, "Public");
                            // The sharing path writes a fresh Public copy, propagates it to the
                            // other modules' Public schemes, and then removes one personal scheme
                            // of this module for userNo. The personal scheme is written again
                            // further down under schemeID.
                            if (bSaveToSchemeGoodsPublic)
                            {

                                //存到共享模式之中时，建立一份全局的方案
                                SaveAsScheme(conn, trans, sSchemeName, sModuleID, "Public", false, schemeData);
                                // This propagation reads the Public scheme of moduleID, which is
                                // the copy just created, because UpdateGoodsSchemeForOtherModule
                                // picks its source by owner and module rather than by SchemeID.
                                UpdateGoodsSchemeForOtherModule(conn, trans, "Public", schemeID, moduleID);
                                // DeleteByModuleID removes the first personal scheme it finds for
                                // the module. If that was schemeID, the header, field and data
                                // rewrite below recreates it under the same ID.
                                DeleteByModuleID(conn, trans, sModuleID, userNo);
                            }
                            else
                            {   //删除可能之前存储的公共方案
                                // The non-sharing path removes every Public scheme in every module
                                // whose ID starts with GoodsOutput: data and fields first, through
                                // joins to the header, and then the headers themselves. After
                                // this, SelectSchemeByModuleIDAndUserNo falls back to personal
                                // schemes for those modules.
                                sb.Clear();
                                sb.AppendLine("DELETE b ");
                                sb.AppendLine("     FROM ReportScheme a");
                                sb.AppendLine("         INNER JOIN ReportSchemeData b ON a.SchemeID = b.SchemeID ");
                                sb.AppendLine("     WHERE a.UserNo = 'Public' ");
                                // The prefix match covers every target module listed in
                                // UpdateGoodsSchemeForOtherModule, not only moduleID.
                                sb.AppendLine("         AND a.ModuleID Like 'GoodsOutput%' ");
                                sb.AppendLine("DELETE c ");
                                sb.AppendLine("     FROM ReportScheme a");
                                sb.AppendLine("         INNER JOIN ReportSchemeField c ON a.SchemeID = c.SchemeID ");
                                sb.AppendLine("     WHERE a.UserNo = 'Public' ");
                                sb.AppendLine("         AND a.ModuleID Like 'GoodsOutput%' ");
                                sb.AppendLine("DELETE a ");
                                sb.AppendLine("     FROM ReportScheme a ");
                                sb.AppendLine("     WHERE a.UserNo = 'public' ");
                                sb.AppendLine("         AND a.ModuleID Like 'GoodsOutput%' ");
                                cmd = db.GetSqlStringCommand(sb.ToString());
                                cmd.Connection = conn;
                                cmd.Transaction = trans;
                                cmd.ExecuteNonQuery();

                                //检查个人存储记录
                                cmd = db.GetSqlStringCommand("SELECT Count(1) FROM ReportScheme WHERE SchemeID = @SchemeID");
                                db.AddInParameter(cmd, "SchemeID", DbType.AnsiString, schemeID);
                                cmd.Connection = conn;
                                cmd.Transaction = trans;
                                // This is the same redirect as in SaveScheme: if schemeID has no
                                // header, the target becomes the user's default scheme for the
                                // module, or else the first one. Unlike SaveScheme, no header is
                                // inserted here, because the rewrite below creates it.
                                if (ConvertService.ConvertToInt(cmd.ExecuteScalar()) == 0)
                                {
                                    string sUpdateSchemeId = string.Empty;
                                    DataTable dtUserSchemeGoods = null;
                                    DataRow[] drCheckDefault = null;

                                    //检查个人下是否存在默认设置
                                    cmd = db.GetSqlStringCommand("SELECT * FROM ReportScheme WHERE UserNo = @UserNo AND ModuleID = @ModuleID ");
                                    db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, strUserNo);
                                    db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, sModuleID);
                                    cmd.Connection = conn;
                                    cmd.Transaction = trans;
                                    // The lookup uses strUserNo from FilterData and sModuleID, and
                                    // sModuleID may be the stored module rather than the moduleID
                                    // parameter.
                                    dtUserSchemeGoods = db.ExecuteDataSet(cmd, trans).Tables[0];

                                    if (dtUserSchemeGoods != null && dtUserSchemeGoods.Rows.Count > 0)
                                    {
                                        drCheckDefault = dtUserSchemeGoods.Select("IsDefault = 1");
                                        if (drCheckDefault.Length != 0)
                                            sUpdateSchemeId = ConvertService.ConvertToString(drCheckDefault[0]["SchemeID"]);
                                        else
                                            sUpdateSchemeId = ConvertService.ConvertToString(dtUserSchemeGoods.Rows[0]["SchemeID"]);
                                    }

                                    if (sUpdateSchemeId.Length > 0)
                                    {
                                        #region 个人设置有该模块记录，修改个人指向的方案ID
                                        schemeID = sUpdateSchemeId;
                                        #endregion
                                    }
                                }
                            }
                        }
                    }
                    #endregion

                    // The target scheme is removed in full and recreated rather than updated. The
                    // header therefore takes the passed name, module, owner and default flag, even
                    // when schemeID was redirected to an existing scheme.
                    sb.Clear();
                    sb.AppendLine("DELETE ReportSchemeData WHERE SchemeID = @SchemeID");
                    sb.AppendLine("DELETE ReportSchemeField WHERE SchemeID = @SchemeID");
                    sb.AppendLine("DELETE ReportScheme WHERE SchemeID = @SchemeID");
                    cmd = db.GetSqlStringCommand(sb.ToString());
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);
                    cmd.ExecuteNonQuery();

                    // The header uses moduleID and userNo from the parameters, not the sModuleID
                    // and strUserNo worked out above.
                    sb.Clear();
                    sb.AppendLine("INSERT INTO ReportScheme (SchemeID, SchemeName, ModuleID, UserNo, IsDefault)");
                    sb.AppendLine(" VALUES (@SchemeID, @SchemeName, @ModuleID, @UserNo, @IsDefault)");
                    cmd = db.GetSqlStringCommand(sb.ToString());

                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);
                    db.AddInParameter(cmd, "@SchemeName", DbType.AnsiString, schemeName);
                    db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, moduleID);
                    db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, userNo);
                    db.AddInParameter(cmd, "@IsDefault", DbType.Boolean, isDefault);
                    cmd.ExecuteNonQuery();

                    #region 存储字段

                    //存储字段
                    bool bExistArea = Generic.ExistColumn("ReportSchemeField", "Area");
                    string sAreaColumns = "";    //默认为空，不查询
                    string sAreaValues = "";      //默认为空，不查询

                    // Optional columns follow the same rule as in SaveScheme: a column is included
                    // only when both the database table and the incoming field table have it.
                    if (bExistArea && schemeData.Tables["ReportSchemeField"].Columns.Contains("Area"))
                    {
                        sAreaColumns += ", Area";
                        sAreaValues += ", @Area";
                    }

                    //存储表存区域及指定表签模板功能
                    bool existFieldID = Fgs.DAL.Generic.ExistColumn("ReportSchemeField", "FieldID");
                    if (existFieldID && schemeData.Tables["ReportSchemeField"].Columns.Contains("FieldID"))
                    {
                        sAreaColumns += ", FieldID";
                        sAreaValues += ", @FieldID";
                    }

                    bool existIsMust = Fgs.DAL.Generic.ExistColumn("ReportSchemeField", "IsMust");
                    if (existIsMust && schemeData.Tables["ReportSchemeField"].Columns.Contains("IsMust"))
                    {
                        sAreaColumns += ", IsMust";
                        sAreaValues += ", @IsMust";
                    }

                    sb.Clear();
                    sb.AppendLine(string.Format(
                        "INSERT INTO ReportSchemeField (SchemeID, FieldName, OrderIndex {0})",
                        sAreaColumns));
                    sb.AppendLine(string.Format(" VALUES (@SchemeID, @FieldName, @OrderIndex {0})", sAreaValues));

                    // Fields are inserted under the final schemeID. Propagation below reads
                    // exactly these rows back, keeping those with IsMust <> 1 and a FieldID
                    // without a dot.
                    foreach (DataRow dr in schemeData.Tables["ReportSchemeField"].Rows)
                    {
                        cmd = db.GetSqlStringCommand(sb.ToString());
                        cmd.Connection = conn;
                        cmd.Transaction = trans;

                        db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);
                        db.AddInParameter(cmd, "@FieldName", DbType.AnsiString, dr["FieldName"]);
                        db.AddInParameter(cmd, "@OrderIndex", DbType.Int16, ConvertService.ConvertToInt(dr["OrderIndex"]));

                        if (bExistArea && schemeData.Tables["ReportSchemeField"].Columns.Contains("Area"))
                            db.AddInParameter(cmd, "@Area", DbType.Int16, ConvertService.ConvertToInt(dr["Area"]));

                        if (existFieldID && schemeData.Tables["ReportSchemeField"].Columns.Contains("FieldID"))
                            db.AddInParameter(cmd, "@FieldID", DbType.AnsiString, ConvertService.ConvertToString(dr["FieldID"]));

                        if (existIsMust && schemeData.Tables["ReportSchemeField"].Columns.Contains("IsMust"))
                            db.AddInParameter(cmd, "@IsMust", DbType.Int16, ConvertService.ConvertToInt(dr["IsMust"]));

                        cmd.ExecuteNonQuery();
                    }

                    cmd = db.GetSqlStringCommand("DELETE FROM ReportSchemeData WHERE SchemeID = @SchemeID");
                    cmd.Connection = conn;
                    cmd.Transaction = trans;
                    db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);
                    cmd.ExecuteNonQuery();

                    //存储方案附加数据（主要用于报表的方案存储条件）
                    if (schemeData.Tables.Contains("ReportSchemeData"))
                    {
                        sb.Clear();
                        sb.AppendLine("INSERT INTO ReportSchemeData (SchemeID, Name, Data)");
                        sb.AppendLine(" VALUES (@SchemeID, @Name, @Data)");

                        foreach (DataRow dr in schemeData.Tables["ReportSchemeData"].Rows)
                        {
                            cmd = db.GetSqlStringCommand(sb.ToString());
                            cmd.Connection = conn;
                            cmd.Transaction = trans;

                            db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, schemeID);
                            db.AddInParameter(cmd, "@Name", DbType.AnsiString, dr["Name"]);
                            db.AddInParameter(cmd, "@Data", DbType.String, dr["Data"]);
                            cmd.ExecuteNonQuery();
                        }
                    }
                    #endregion

                    //最后修改其他模块带过来的方案,方案存储完毕之后才存储其他模块中的默认方案
                    if (UpdateGoodsSchemeForOtherModule(conn, trans, userNo, schemeID, moduleID))
                    {
                        // Propagation runs last because it reads this module's saved fields from
                        // the database inside the same transaction. If it returns false,
                        // everything is rolled back, including the scheme save itself.
                        trans.Commit();
                    }
                    else
                    {
                        trans.Rollback();
                        // The empty return tells the caller nothing was kept, since the rollback
                        // also undid the header, fields and data written above.
                        schemeID = string.Empty;
                    }

                    return schemeID;
                }
                catch (Exception)
                {
                    if (trans != null)
                        trans.Rollback();

                    throw;
                }
            }
        }

        /// <summary>
        /// 复制相应的模块方案到其他模块
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="userNo"></param>
        /// <param name="schemeID"></param>
        /// <param name="sCurrGoodsModuleID"></param>
        private static bool UpdateGoodsSchemeForOtherModule(DbConnection conn, DbTransaction trans, string userNo, string schemeID, string sCurrGoodsModuleID)
        {
            // Pushes one module's field choice into a fixed sequence of other goods-output modules
            // for the same owner. It reads the source fields once. Then, for each target other
            // than the source module, it fills dtBillMustField with that target's required fields
            // and calls UpdateGoodsSchemeForOtherModuleDetail. bResult gates every block, so after
            // the first false result no further module is touched and false is returned.
            StringBuilder sb = new StringBuilder();
            Database db = DatabaseService.NewDatabase();

            bool bResult = true;
            string sModuleName = string.Empty;
            string sTargetGoodsModuleID = string.Empty;
            #region 查询模块简称
            sb.Clear();
            sb.AppendLine("SELECT b.FieldID, b.FieldName ");
            sb.AppendLine("FROM ReportScheme a ");
            sb.AppendLine("     INNER JOIN ReportSchemeField b ON a.SchemeID = b.SchemeID ");
            sb.AppendLine("WHERE 1 = 1 ");
            // Only optional source fields are copied. Rows with IsMust = 1 are excluded, and so
            // are rows whose IsMust is NULL, because NULL <> 1 is not true in SQL. Each target
            // receives its own required list instead.
            sb.AppendLine("     AND b.IsMust <> 1 ");
            // FieldIDs containing a dot are skipped, so qualified IDs like those in the
            // order-processing required list are never copied from a source scheme.
            sb.AppendLine("     AND CHARINDEX('.', b.FieldID) = 0");
            sb.AppendLine("     AND a.UserNo = @UserNo ");
            // The source is picked by owner and module, not by SchemeID, so if the owner has
            // several schemes in the module, fields from all of them come back together.
            sb.AppendLine("     AND a.ModuleID = @CurrGoodsModuleID ");
            //仓库出货方案中的“结算价”不传递到其他模块
            if (sCurrGoodsModuleID.Equals("GoodsOutputWout", StringComparison.InvariantCultureIgnoreCase))
            {
                sb.AppendLine(" AND b.FieldID <> 'BalancePrice' ");
            }
            // Source fields come back in OrderIndex order, and that is the order in which they are
            // appended to each target.
            sb.AppendLine("Order By b.OrderIndex ");
            DbCommand aCmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(aCmd, "UserNo", DbType.AnsiString, userNo);
            db.AddInParameter(aCmd, "CurrGoodsModuleID", DbType.AnsiString, sCurrGoodsModuleID);
            // The read joins the caller's transaction, so fields written earlier in the same
            // transaction are visible.
            DataTable dt = db.ExecuteDataSet(aCmd, trans).Tables[0];
            // One reusable two-column table (FieldID, FieldName) holds the current target's
            // required fields. Each block clears and refills it before calling the detail helper,
            // which only reads it.
            DataTable dtBillMustField = new DataTable();
            dtBillMustField.Columns.Add("FieldID", Type.GetType("System.String"));
            dtBillMustField.Columns.Add("FieldName", Type.GetType("System.String"));
            dtBillMustField.TableName = "ReportSchemeField";
            #endregion
            #region 货号期货订单
            sTargetGoodsModuleID = "GoodsOutputOrderFutures";
            // Every block follows one pattern: skip the target when it equals the source module
            // (case-insensitive), otherwise load its required fields in display order, set its
            // display name and merge. Example: saving from GoodsOutputReNewOrder skips only that
            // block and runs all the others.
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("deliver_date", "交货日期");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Unitprice", "订货价");
                dtBillMustField.Rows.Add("Amount", "订货额");
                dtBillMustField.Rows.Add("Explain", "说明");
                // sModuleName becomes the prefix of the target scheme's name whenever the detail
                // helper has to create that scheme.
                sModuleName = "期货订单";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码补货(订货)单
            sTargetGoodsModuleID = "GoodsOutputReNewOrder";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("deliver_date", "交货日期");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Unitprice", "订货价");
                dtBillMustField.Rows.Add("Amount", "订货额");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "补货(订货)单";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码配货单
            sTargetGoodsModuleID = "GoodsOutputWSorting";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Unitprice", "结算价");
                dtBillMustField.Rows.Add("Amount", "结算额");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "配货单";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道补货通知单
            sTargetGoodsModuleID = "GoodsOutputRenotice";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("Amount", "结算额");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("UnitPrice", "零售价");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道退货通知";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道退货单
            sTargetGoodsModuleID = "GoodsOutputCShopRtn";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPriceByRetail", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("UnitPrice", "零售价");
                dtBillMustField.Rows.Add("Money", "零售额");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("BalanceMoney", "结算额");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道退货";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码仓库收退货单
            sTargetGoodsModuleID = "GoodsOutputWReturn";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Amount", "金额");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                sModuleName = "仓库收退货";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道调出通知单
            sTargetGoodsModuleID = "GoodsOutputShopApplyOut";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("BalancePrice", "调出结算价");
                dtBillMustField.Rows.Add("LoadOutDiscount", "调出折扣");
                dtBillMustField.Rows.Add("Amount", "调出结算额");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("LoadInPrice", "调入价");
                dtBillMustField.Rows.Add("InAmount", "调入额");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道调出通知";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码仓库验收入库单
            sTargetGoodsModuleID = "GoodsOutputWReceipt";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("UnitPrice", "采购价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Money", "采购额");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("CurrencyPrice", "外币价");
                dtBillMustField.Rows.Add("CurrencyAmount", "外币金额");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("MaterialPrice", "物料价");
                dtBillMustField.Rows.Add("Item", "项目");
                dtBillMustField.Rows.Add("Pattern", "款型");
                sModuleName = "厂家来货";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码仓库供应商退货
            sTargetGoodsModuleID = "GoodsOutputWPurchaseRtn";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("UnitPrice", "采购价");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Amount", "采购额");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("CurrencyPrice", "外币");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("MaterialPrice", "物料价");
                dtBillMustField.Rows.Add("Item", "项目");
                dtBillMustField.Rows.Add("Pattern", "款型");
                sModuleName = "采购退货";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码出货单
            sTargetGoodsModuleID = "GoodsOutputWout";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("UnitPrice", "结算价");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Amount", "结算额");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("Item", "项目");
                dtBillMustField.Rows.Add("Pattern", "款型");
                sModuleName = "仓库出货";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码调出单
            sTargetGoodsModuleID = "GoodsOutputWMoveOut";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Money", "结算额");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("LoadInPrice", "调入价");
                dtBillMustField.Rows.Add("LoadInDiscount", "调入折扣");
                dtBillMustField.Rows.Add("Item", "项目");
                dtBillMustField.Rows.Add("Pattern", "款型");
                sModuleName = "仓库调出";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码仓库调入单
            sTargetGoodsModuleID = "GoodsOutputWMoveIn";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("BalanceMoney", "结算额");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("LoadOutPrice", "调出价");
                dtBillMustField.Rows.Add("LoadOutDiscount", "调出折扣");
                dtBillMustField.Rows.Add("Item", "项目");
                dtBillMustField.Rows.Add("Pattern", "款型");
                sModuleName = "仓库调入";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码仓库盘点单
            sTargetGoodsModuleID = "GoodsOutputWPdStock";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                // Stock-count targets list Location first, so when it is missing it gets the
                // lowest new OrderIndex.
                dtBillMustField.Rows.Add("Location", "仓位");
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("Amount", "吊牌额");               
                dtBillMustField.Rows.Add("Explain", "说明");                
                dtBillMustField.Rows.Add("Item", "项目");               
                sModuleName = "仓库盘点";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码仓库零售单
            sTargetGoodsModuleID = "GoodsOutputWareRetail";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("UnitPrice", "结算价");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Amount", "结算额");
                dtBillMustField.Rows.Add("Explain", "说明");               
                dtBillMustField.Rows.Add("Item", "项目");
                sModuleName = "仓库零售";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码损益调整单
            sTargetGoodsModuleID = "GoodsOutputWbalance";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("Item", "项目"); 
                sModuleName = "仓库损益";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码采购单
            sTargetGoodsModuleID = "GoodsOutputWPurchase";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Price", "采购价");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Amount", "金额");
                dtBillMustField.Rows.Add("Deliver_Date", "交货日期");
                dtBillMustField.Rows.Add("CurrencyPrice", "外币价");
                dtBillMustField.Rows.Add("CurrencyAmount", "外币金额");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("MaterialPrice", "物料价");
                dtBillMustField.Rows.Add("Item", "项目");
                sModuleName = "采购单";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道采购收货单
            sTargetGoodsModuleID = "GoodsOutputShopReceiveBySupply";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_No", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("UnitPrice", "采购价");
                dtBillMustField.Rows.Add("Amount", "采购额");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道采购收货";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道采购退货单
            sTargetGoodsModuleID = "GoodsOutputShopReturnBySupply";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("UnitPrice", "采购价");
                dtBillMustField.Rows.Add("Amount", "采购额");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道采购退货";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道采购收货单
            // GoodsOutputShopReceiveBySupply is merged a second time with the same required list.
            // The first pass already inserted whatever was missing, so this pass finds those
            // fields in the target and adds no row the first pass added.
            sTargetGoodsModuleID = "GoodsOutputShopReceiveBySupply";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_No", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("UnitPrice", "采购价");
                dtBillMustField.Rows.Add("Amount", "采购额");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道采购收货";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道采购到货通知单
            sTargetGoodsModuleID = "GoodsOutputShopArrivalBySupply";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Price", "采购价");
                dtBillMustField.Rows.Add("Amount", "结算额");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道采购到货通知";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道采购退货通知单
            sTargetGoodsModuleID = "GoodsOutputShopRenoticeBySupply";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_No", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Price", "采购价");
                dtBillMustField.Rows.Add("Amount", "结算额");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道采购退货通知";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道调出单
            sTargetGoodsModuleID = "GoodsOutputCMoveOut";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_No", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("InPrice", "调入价");
                dtBillMustField.Rows.Add("InAmount", "调入额");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("Money", "结算额");
                dtBillMustField.Rows.Add("UnitPrice", "零售价");
                dtBillMustField.Rows.Add("Amount", "零售额");
                dtBillMustField.Rows.Add("LoadOutDiscount", "调出折扣");
                dtBillMustField.Rows.Add("InDpPriceByBatch", "调入吊牌价");
                dtBillMustField.Rows.Add("InDpAmount", "调入吊牌额");
                dtBillMustField.Rows.Add("Discount", "调入折扣");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道调出";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道调入单
            sTargetGoodsModuleID = "GoodsOutputCMoveIn";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_No", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("DpPriceByRetail", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("UnitPrice", "零售价");
                dtBillMustField.Rows.Add("Amount", "零售额");
                dtBillMustField.Rows.Add("Discount", "调入折扣");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("BalanceAmount", "结算额");
                dtBillMustField.Rows.Add("OutPrice", "调出价");
                dtBillMustField.Rows.Add("LoadOutDiscount", "调出折扣");
                dtBillMustField.Rows.Add("OutAmount", "调出结算额");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道调入";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道盘点单
            sTargetGoodsModuleID = "GoodsOutputCPdStock";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Location", "仓位");
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("DpPriceByRetail", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("BalanceMoney", "结算额");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "渠道盘点";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道核销单
            sTargetGoodsModuleID = "GoodsOutputShopCheck2";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("ColorID", "颜色编号");
                dtBillMustField.Rows.Add("Color", "颜色说明");
                dtBillMustField.Rows.Add("Long", "内长");
                dtBillMustField.Rows.Add("DpPriceByRetail", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("DiscountPrice", "折让价");
                dtBillMustField.Rows.Add("Amount", "金额");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("BusiManID", "营业员编号");
                dtBillMustField.Rows.Add("Status", "状态");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("BuisnessManName", "营业员名称");
                dtBillMustField.Rows.Add("UnitPrice", "零售价");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                sModuleName = "渠道核销二";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 渠道退货单
            sTargetGoodsModuleID = "GoodsOutputCRecive";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("DpPriceByBatch", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("UnitPrice", "零售价");
                dtBillMustField.Rows.Add("Amount", "零售额");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("BalanceAmount", "结算额");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("Pattern", "款型");
                dtBillMustField.Rows.Add("Item", "项目");
                sModuleName = "渠道退货";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 零售订单处理
            sTargetGoodsModuleID = "GoodsOutputKS_OrdersProcess";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                // This target's required FieldIDs carry an "a." prefix. They are matched against
                // the target's existing FieldIDs or FieldNames exactly as written. No copied
                // source field can equal them by FieldID, because source IDs never contain a dot.
                dtBillMustField.Rows.Add("a.WebGoodsName", "商品名称");
                dtBillMustField.Rows.Add("a.BarCode", "条形码");
                dtBillMustField.Rows.Add("a.Goods_No", "货号");
                dtBillMustField.Rows.Add("a.Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("a.ColorID", "颜色");
                dtBillMustField.Rows.Add("a.Color", "颜色说明");
                dtBillMustField.Rows.Add("a.Long", "内长");
                dtBillMustField.Rows.Add("a.Size", "尺码");
                dtBillMustField.Rows.Add("a.SkuPropertiesName", "属性");
                dtBillMustField.Rows.Add("a.Quantity", "数量");
                dtBillMustField.Rows.Add("a.UnitPrice", "吊牌价");
                dtBillMustField.Rows.Add("a.Price", "售价");
                dtBillMustField.Rows.Add("a.DiscountPrice", "实卖价");
                dtBillMustField.Rows.Add("a.DpDiscount", "吊牌折扣");
                dtBillMustField.Rows.Add("a.Discount", "折扣");
                dtBillMustField.Rows.Add("a.TotalFee", "金额");
                dtBillMustField.Rows.Add("a.RefundAmount", "退款金额");
                dtBillMustField.Rows.Add("a.MappingData", "申请退款");
                dtBillMustField.Rows.Add("a.HasGoodsReturn", "是否退货");
                dtBillMustField.Rows.Add("a.ReturnNum", "退货数量");
                dtBillMustField.Rows.Add("a.ReturnDetail", "退货明细");
                dtBillMustField.Rows.Add("a.isLackStock", "是否缺货");
                sModuleName = "零售订单处理";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码到货通知
            sTargetGoodsModuleID = "GoodsOutputArrival";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Price", "采购价");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Amount", "金额");
                dtBillMustField.Rows.Add("Deliver_Date", "交货日期");
                dtBillMustField.Rows.Add("CurrencyPrice", "外币价");
                dtBillMustField.Rows.Add("CurrencyAmount", "外币金额");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("MaterialPrice", "物料价");
                sModuleName = "厂家到货通知单";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码仓库调出通知单
            sTargetGoodsModuleID = "GoodsOutputApplyOut";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("BalancePrice", "结算价");
                dtBillMustField.Rows.Add("BalanceMoney", "结算额");
                dtBillMustField.Rows.Add("LoadInPrice", "调入价");
                dtBillMustField.Rows.Add("LoadInDiscount", "调入折扣"); 
                sModuleName = "仓库调出通知";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码采购退货通知单
            sTargetGoodsModuleID = "GoodsOutputWarePuRenotice";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("Discount", "折扣");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("Price", "价格");
                dtBillMustField.Rows.Add("NotTaxPrice", "不含税价");
                dtBillMustField.Rows.Add("TaxRate", "税率");
                dtBillMustField.Rows.Add("Explain", "说明");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Amount", "结算额");
                dtBillMustField.Rows.Add("MaterialPrice", "物料价");
                sModuleName = "采购退货通知单";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion
            #region 货码申请单
            sTargetGoodsModuleID = "GoodsOutputApply";
            if (bResult && (!sCurrGoodsModuleID.Equals(sTargetGoodsModuleID, StringComparison.InvariantCultureIgnoreCase)))
            {
                dtBillMustField.Rows.Clear();
                dtBillMustField.Rows.Add("Goods_no", "货号");
                dtBillMustField.Rows.Add("Goods_Name", "货品名称");
                dtBillMustField.Rows.Add("Quantity", "数量");
                dtBillMustField.Rows.Add("DpPrice", "吊牌价");
                dtBillMustField.Rows.Add("DpAmount", "吊牌额");
                dtBillMustField.Rows.Add("Explain", "说明");
                sModuleName = "申请单";
                //更新其他模块方案
                bResult = UpdateGoodsSchemeForOtherModuleDetail(conn, trans, userNo, sTargetGoodsModuleID, dtBillMustField, dt, sModuleName);
            }
            #endregion

            // Returns false only if a detail call returned false; exceptions from any call
            // propagate to the caller, which rolls back.
            return bResult;          
        }

        /// <summary>
        /// 根据条件复制方案到其他“亲戚”方案
        /// 管理方案复制报表相关的方案
        /// </summary>
        /// <param name="conn"></param>
        /// <param name="trans"></param>
        /// <param name="userNo"></param>
        /// <param name="sTargetGoodsModuleID"></param>
        /// <param name="dtBillMustField"></param>
        /// <param name="dtOrginalGoodsField"></param>
        /// <param name="sModuleName"></param>
        /// <returns></returns>
        private static bool UpdateGoodsSchemeForOtherModuleDetail(DbConnection conn, DbTransaction trans, string userNo, string sTargetGoodsModuleID, DataTable dtBillMustField, DataTable dtOrginalGoodsField, string sModuleName)
        {
            // Merges into one target module's scheme for the owner: required fields first, then
            // copied source fields, each appended after the current highest OrderIndex. The target
            // scheme is looked up by module and owner and is created when missing. A field already
            // in the target is never inserted again, and no existing target field is removed or
            // reordered. All reads and writes use the caller's transaction.
            StringBuilder sb = new StringBuilder();
            Database db = DatabaseService.NewDatabase();
            string sTargetSchemeID = string.Empty;
            // A newly created target scheme is named from the display name plus the marker, with
            // the global suffix added for the Public owner (compared case-insensitively). Example:
            // owner Public and display name N give N, then the marker, then the suffix.
            string schemeName = string.Format("{0}货品字段选择", sModuleName);
            int iIndex = 0;
            if (userNo.Equals("Public", StringComparison.CurrentCultureIgnoreCase))
                schemeName += "全局方案";


            #region 获取方案ID
            sb.Clear();
            sb.AppendLine("SELECT SchemeID");
            sb.AppendLine("     FROM ReportScheme");
            sb.AppendLine("     WHERE ModuleID = @ModuleID");
            sb.AppendLine("         AND UserNo = @UserNo");
            DbCommand aCmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(aCmd, "@ModuleID", DbType.AnsiString, sTargetGoodsModuleID);
            db.AddInParameter(aCmd, "@UserNo", DbType.AnsiString, userNo);
            // When the owner has several schemes in the target module, ExecuteScalar returns the
            // first SchemeID, so only that scheme is merged into.
            sTargetSchemeID = ConvertService.ConvertToString(db.ExecuteScalar(aCmd, trans));
            #endregion
            #region 期货订单方案不存在添加方案
            // A missing scheme is created as non-default under a new GUID. Its field list starts
            // empty, so every required field and every copied field gets inserted.
            if (string.IsNullOrWhiteSpace(sTargetSchemeID))
            {
                sTargetSchemeID = Guid.NewGuid().ToString();
                sb.Clear();
                sb.AppendLine("INSERT INTO ReportScheme (SchemeID, SchemeName, ModuleID, UserNo, IsDefault)");
                sb.AppendLine("                 VALUES (@SchemeID, @SchemeName, @ModuleID, @UserNo, @IsDefault)");
                // The insert carries the caller's connection and transaction, so the new header is
                // visible to the reads that follow.
                aCmd = db.GetSqlStringCommand(sb.ToString());
                aCmd.Connection = conn;
                aCmd.Transaction = trans;
                db.AddInParameter(aCmd, "@SchemeID", DbType.AnsiString, sTargetSchemeID);
                db.AddInParameter(aCmd, "@SchemeName", DbType.AnsiString, schemeName);
                db.AddInParameter(aCmd, "@ModuleID", DbType.AnsiString, sTargetGoodsModuleID);
                db.AddInParameter(aCmd, "@UserNo", DbType.AnsiString, userNo);
                db.AddInParameter(aCmd, "@IsDefault", DbType.Boolean, false);
                aCmd.ExecuteNonQuery();
            }
            #endregion
            #region 获取字段最大顺序号
            sb.Clear();
            sb.AppendLine("SELECT MAX(OrderIndex) OrderIndex");
            sb.AppendLine("     FROM ReportSchemeField b ");
            sb.AppendLine("     WHERE 1 = 1 ");
            sb.AppendLine("         AND b.SchemeID = @TargetSchemeGoodsID ");
            aCmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(aCmd, "TargetSchemeGoodsID", DbType.AnsiString, sTargetSchemeID);
            aCmd.Connection = conn;
            aCmd.Transaction = trans;
            // The current highest OrderIndex is the base for appended fields, and each insert
            // increments it first. Example: with an existing maximum of 5, two missing required
            // fields get 6 and 7, and one copied field then gets 8.
            iIndex = ConvertService.ConvertToInt(db.ExecuteScalar(aCmd,trans));
            #endregion

            #region 查询报表指定方案的所有字段
            sb.Clear();
            sb.AppendLine("SELECT b.FieldID, b.FieldName, b.OrderIndex ");
            sb.AppendLine("     FROM ReportSchemeField b ");
            sb.AppendLine("     WHERE 1 = 1 ");
            sb.AppendLine("         AND b.SchemeID = @TargetSchemeGoodsID ");
            sb.AppendLine("     Order By b.OrderIndex ");
            aCmd = db.GetSqlStringCommand(sb.ToString());
            aCmd.Connection = conn;
            aCmd.Transaction = trans;
            db.AddInParameter(aCmd, "TargetSchemeGoodsID", DbType.AnsiString, sTargetSchemeID);
            // This snapshot of the target's fields is taken once, before any insert, and is never
            // refreshed. The required-list check and the source-list check below both compare
            // against it.
            DataTable dtReportScheme = db.ExecuteDataSet(aCmd, trans).Tables[0];
            #endregion
            sb.Clear();
            // Unlike the save methods, this INSERT always names FieldID and IsMust, so
            // ReportSchemeField needs both columns for propagation to succeed.
            sb.AppendLine("INSERT INTO ReportSchemeField (SchemeID, FieldName, OrderIndex, FieldID, IsMust)");
            sb.AppendLine(" VALUES (@SchemeID, @FieldName, @OrderIndex, @FieldID, @IsMust)");
            //报表方案中没有该字段才插入
            foreach (DataRow drMustField in dtBillMustField.Rows)
            {
                // A required field counts as present when any existing target field matches it by
                // FieldID or by FieldName, trimmed and case-insensitive. A target field stored
                // under another ID but with the same name therefore also counts as present.
                if ((from r in dtReportScheme.AsEnumerable()
                     where
                         ConvertService.ConvertToString(r["FieldID"]).Trim().Equals(ConvertService.ConvertToString(drMustField["FieldID"]).Trim(), StringComparison.InvariantCultureIgnoreCase)
                     || ConvertService.ConvertToString(r["FieldName"]).Trim().Equals(ConvertService.ConvertToString(drMustField["FieldName"]).Trim(), StringComparison.InvariantCultureIgnoreCase)
                     select r).ToArray().Length == 0)
                {
                    iIndex++;
                    aCmd = db.GetSqlStringCommand(sb.ToString());
                    aCmd.Connection = conn;
                    aCmd.Transaction = trans;
                    db.AddInParameter(aCmd, "@SchemeID", DbType.AnsiString, sTargetSchemeID);
                    db.AddInParameter(aCmd, "@FieldName", DbType.AnsiString, ConvertService.ConvertToString(drMustField["FieldName"]));
                    db.AddInParameter(aCmd, "@OrderIndex", DbType.Int32, iIndex);
                    db.AddInParameter(aCmd, "@FieldID", DbType.AnsiString, ConvertService.ConvertToString(drMustField["FieldID"]));
                    // Required fields are flagged IsMust = 1. That also keeps them out of what
                    // UpdateGoodsSchemeForOtherModule copies when this target later becomes a
                    // source.
                    db.AddInParameter(aCmd, "@IsMust", DbType.Int16, 1);
                    aCmd.ExecuteNonQuery();
                }
            }


            // Copied source fields are checked against the target snapshot by FieldID only, then
            // against the required list by FieldID. A source field that is also a required field
            // of this target is therefore never inserted twice in one pass.
            foreach (DataRow drMustField in dtOrginalGoodsField.Rows)
            {
                if ((from r in dtReportScheme.AsEnumerable()
                     where
                         ConvertService.ConvertToString(r["FieldID"]).Trim().Equals(ConvertService.ConvertToString(drMustField["FieldID"]).Trim(), StringComparison.InvariantCultureIgnoreCase)
                     select r).ToArray().Length == 0)
                {
                    //原方案中的字段在必选字段中也没有时，才追加到方案末尾
                    if ((from r in dtBillMustField.AsEnumerable()
                         where
                             ConvertService.ConvertToString(r["FieldID"]).Trim().Equals(ConvertService.ConvertToString(drMustField["FieldID"]).Trim(), StringComparison.InvariantCultureIgnoreCase)
                         select r).ToArray().Length == 0)
                    {
                        // Copied fields are appended after the required ones, in source OrderIndex
                        // order, with IsMust = 0 and the FieldName from the source row.
                        iIndex++;
                        aCmd = db.GetSqlStringCommand(sb.ToString());
                        aCmd.Connection = conn;
                        aCmd.Transaction = trans;
                        db.AddInParameter(aCmd, "@SchemeID", DbType.AnsiString, sTargetSchemeID);
                        db.AddInParameter(aCmd, "@FieldName", DbType.AnsiString, ConvertService.ConvertToString(drMustField["FieldName"]));
                        db.AddInParameter(aCmd, "@OrderIndex", DbType.Int32, iIndex);
                        db.AddInParameter(aCmd, "@FieldID", DbType.AnsiString, ConvertService.ConvertToString(drMustField["FieldID"]));
                        db.AddInParameter(aCmd, "@IsMust", DbType.Int16, 0);
                        aCmd.ExecuteNonQuery();
                    }
                }
            }           

            // Returns true on every path that finishes; a failing command throws instead.
            return true;
        }

        /// <summary>
        /// Removes one scheme of a module and owner, on the caller's connection and transaction.
        /// Only the first SchemeID returned is deleted, so when several schemes share the module
        /// and owner, one call leaves the others in place. Returns true whether or not anything was
        /// found.
        /// </summary>
        public static bool DeleteByModuleID(DbConnection conn, DbTransaction trans, string sModuleID, string sUserID)
        {
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();
            string scheme = string.Empty;

            // The lookup runs inside the caller's transaction, so a scheme inserted earlier in the
            // same transaction can be found and deleted.
            DbCommand cmd = db.GetSqlStringCommand("SELECT SchemeID FROM ReportScheme WHERE ModuleID = @ModuleID AND UserNo = @UserNo");

            db.AddInParameter(cmd, "ModuleID", DbType.AnsiString, sModuleID);
            db.AddInParameter(cmd, "UserNo", DbType.AnsiString, sUserID);
            cmd.Connection = conn;
            cmd.Transaction = trans;
            scheme = ConvertService.ConvertToString(cmd.ExecuteScalar()).Trim();

            // A blank lookup result skips the deletes, so a module and owner with no scheme is a
            // no-op.
            if (scheme.Length > 0)
            {
                sb.Clear();
                // The header delete also checks UserNo, while the field and data deletes use
                // SchemeID alone. All three run in one batch inside the caller's transaction.
                sb.AppendLine("DELETE ReportScheme WHERE SchemeID = @SchemeID AND UserNo = @UserNo");
                sb.AppendLine("DELETE ReportSchemeField WHERE SchemeID = @SchemeID");
                sb.AppendLine("DELETE ReportSchemeData WHERE SchemeID = @SchemeID");
                DbCommand cmd2 = db.GetSqlStringCommand(sb.ToString());
                db.AddInParameter(cmd2, "@SchemeID", DbType.AnsiString, scheme);
                db.AddInParameter(cmd2, "@UserNo", DbType.AnsiString, sUserID);
                cmd2.Connection = conn;
                cmd2.Transaction = trans;
                cmd2.ExecuteNonQuery();
            }

            return true;
        }

        /// <summary>
        /// 设置报表方案公共属性
        /// </summary>
        /// <param name="sModuleID"></param>
        /// <param name="sUserID"></param>
        /// <param name="sSchemeID"></param>
        /// <param name="bIsPublic"></param>
        /// <returns></returns>
        public static bool SaveToBillPublicScheme(string sModuleID, string sUserID, string sSchemeID, bool bIsPublic)
        {
            // Shares or unshares a scheme by rewriting both IsPublic and the owner: sharing sets
            // UserNo to Public, unsharing hands the scheme to sUserID. Example: bIsPublic false
            // with user U sets IsPublic to 0 and UserNo to U. The row must match both ModuleID and
            // SchemeID; no transaction is used, and true is returned whenever no exception is
            // thrown.
            Database db = DatabaseService.NewDatabase();
            StringBuilder sb = new StringBuilder();

            sb.Clear();
            // Because ownership moves together with the flag, a shared scheme is found by the
            // Public reads in SelectSchemeByModuleIDAndUserNo and
            // SelectSchemeListByModuleIDAndUserNo, while an unshared one is found only by its new
            // owner's reads.
            sb.AppendLine("UPDATE ReportScheme SET IsPublic = @IsPublic, UserNo = @UserNo WHERE ModuleID = @ModuleID AND SchemeID = @SchemeID");
            DbCommand cmd = db.GetSqlStringCommand(sb.ToString());
            db.AddInParameter(cmd, "@UserNo", DbType.AnsiString, bIsPublic ? "Public" : sUserID);
            db.AddInParameter(cmd, "@ModuleID", DbType.AnsiString, sModuleID);
            db.AddInParameter(cmd, "@SchemeID", DbType.AnsiString, sSchemeID);
            db.AddInParameter(cmd, "@IsPublic", DbType.Boolean, bIsPublic);
            db.ExecuteNonQuery(cmd);

            return true;
        }
    }
}
