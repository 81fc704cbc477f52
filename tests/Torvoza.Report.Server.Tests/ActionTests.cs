/*
 * Drives the report server's JSON actions the way the host does: arguments are serialized to JSON,
 * passed to ActionList.CallAction, and the reply is parsed and checked for its Code and Result.
 * The tests cover dispatch errors and the zipped reply, then report schemes: save-as, listing,
 * field and data read-back, save, default, rename, publish, delete, and copying goods fields to
 * bill modules. Filter data with SaveToSchemeGoodsPublic decides whether a public copy is built,
 * and only ADMIN saves produce one in these tests. The tests share one ERP database through the
 * "ERP" collection, which keeps them from running in parallel. Each test uses its own ModuleID, so
 * schemes saved by one test do not show up in another's lists.
 */
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Torvoza.Fgs.DAL;
using Xunit;

namespace Torvoza.Report.Server.Tests
{
    /// <summary>The JSON actions, through ActionList.CallAction as the host calls it.</summary>
    [Collection("ERP")]
    public class ActionTests
    {
        /// <summary>
        /// Action names are the full type name, a dot and the method name; the dispatch test shows
        /// that a name without a dot gives code 5001.
        /// </summary>
        private const string Scheme = "Torvoza.Report.Server.BLL.ReportScheme.";

        private static JObject Call(string action, object args)
        {
            // The reply is a JSON object with a numeric Code, where 0 means success, and a Result
            // holding what the action returned.
            return JObject.Parse(ActionList.CallAction(action, JsonConvert.SerializeObject(args)));
        }

        private static JToken Ok(string action, object args)
        {
            // Asserting Code 0 here makes a failing action stop the test at the call, rather than
            // at a later null Result.
            JObject result = Call(action, args);
            Assert.Equal(0, (int)result["Code"]);
            return result["Result"];
        }

        private static object Fields(params object[] rows)
        {
            // Wraps the given field rows in SchemeData, with one ReportSchemeData entry named
            // Date; the field test reads that entry back, and the list test relies on it for
            // HasSchemeData.
            return new { ReportSchemeField = rows, ReportSchemeData = new[] { new { Name = "Date", Data = "2026-12-01" } } };
        }

        private static string SaveAs(string module, string user, string name, object data)
        {
            // IsDefault is false, so these saves do not change which scheme a list puts first; the
            // action returns the new SchemeID as a string.
            return (string)Ok(Scheme + "SaveAsScheme", new { SchemeName = name, ModuleID = module, UserNo = user, IsDefault = false, SchemeData = data });
        }

        private static JArray List(string module, string user)
        {
            return (JArray)Ok(Scheme + "SelectSchemeListByModuleIDAndUserNo", new { ModuleID = module, UserNo = user })["Table"];
        }

        [Fact]
        public void Dispatch_returns_the_action_result_as_json_and_zipped()
        {
            Assert.Equal("A", (string)Ok("Torvoza.Report.Server.BLL.GoodsSize.GetSizeClassByGoods_No", new { Goods_No = "G1" }));

            byte[] zipped = ActionList.CallActionZip("Torvoza.Report.Server.BLL.GoodsSize.GetSizeClassByGoods_No", "{\"Goods_No\":\"G2\"}");
            // CallActionZip returns the same JSON reply compressed with GZip as UTF-8, so it is
            // decompressed before Result is read; G1 gives size class A and G2 gives B.
            using (var reader = new StreamReader(new GZipStream(new MemoryStream(zipped), CompressionMode.Decompress), Encoding.UTF8))
                Assert.Equal("B", (string)JObject.Parse(reader.ReadToEnd())["Result"]);
        }

        [Fact]
        public void Dispatch_answers_5000_without_action_5001_without_dot_and_5002_for_an_unknown_action()
        {
            // An empty action gives 5000, a name with no dot gives 5001, and a well-formed name
            // with no matching method gives 5002.
            Assert.Equal(5000, (int)Call("", new { })["Code"]);
            Assert.Equal(5001, (int)Call("ReportScheme", new { })["Code"]);
            Assert.Equal(5002, (int)Call(Scheme + "NoSuchAction", new { })["Code"]);
        }

        [Fact]
        public void Scheme_lists_give_public_schemes_first_and_the_users_with_public_ones()
        {
            string own = SaveAs("RptLists", "U01", "个人方案", Fields());
            Assert.Equal(own, (string)Ok(Scheme + "SelectSchemeByModuleIDAndUserNo", new { ModuleID = "RptLists", UserNo = "U01" })["Table"][0]["SchemeID"]);

            string shared = SaveAs("RptLists", "Public", "全局方案", Fields());
            // Once a public scheme exists for the module, the by-user action returns only that one
            // and no longer returns the user's own scheme.
            JToken first = Ok(Scheme + "SelectSchemeByModuleIDAndUserNo", new { ModuleID = "RptLists", UserNo = "U01" })["Table"];
            Assert.Equal(new[] { shared }, first.Select(r => (string)r["SchemeID"]));
            // Both lists are sorted before comparing, because only their membership is checked
            // here and not the order the action returns.
            Assert.Equal(new[] { shared, own }.OrderBy(x => x), List("RptLists", "U01").Select(r => (string)r["SchemeID"]).OrderBy(x => x));
            Assert.Equal(1, (int)List("RptLists", "U01")[0]["HasSchemeData"]);
        }

        [Fact]
        public void Scheme_by_user_ignores_public_schemes_where_the_IsPublic_column_is_missing()
        {
            string own = SaveAs("RptListsNoPublic", "U01", "个人方案", Fields());
            SaveAs("RptListsNoPublic", "Public", "全局方案", Fields());
            // Drops IsPublic to check that the by-user action still works without that column:
            // only the own scheme comes back, with no IsPublic key. The finally block adds the
            // column back so the other tests in the collection see it.
            Erp.Exec("ALTER TABLE ReportScheme DROP COLUMN IsPublic");
            try
            {
                JToken rows = Ok(Scheme + "SelectSchemeByModuleIDAndUserNo", new { ModuleID = "RptListsNoPublic", UserNo = "U01" })["Table"];
                Assert.Equal(new[] { own }, rows.Select(r => (string)r["SchemeID"]));
                Assert.Null(rows[0]["IsPublic"]);
            }
            finally
            {
                Erp.Exec("ALTER TABLE ReportScheme ADD IsPublic BIT DEFAULT 0");
            }
        }

        [Fact]
        public void Scheme_fields_come_with_area_and_data_by_id_and_by_name()
        {
            // Fields are saved with OrderIndex 2 and then 1, so reading back in order puts 货号
            // first; its Area of 2 must survive the round trip.
            string id = SaveAs("RptFields", "U01", "字段方案", Fields(new { FieldName = "数量", OrderIndex = 2, Area = 1 }, new { FieldName = "货号", OrderIndex = 1, Area = 2 }));
            JToken result = Ok(Scheme + "SelectSchemeFieldBySchemeID", new { SchemeID = id });
            Assert.Equal(new[] { "货号", "数量" }, result["ReportSchemeField"].Select(r => (string)r["FieldName"]));
            Assert.Equal(2, (int)result["ReportSchemeField"][0]["Area"]);
            Assert.Equal("2026-12-01", (string)result["ReportSchemeData"][0]["Data"]);

            JToken byName = Ok(Scheme + "SelectSchemeFieldBySchemeName", new { SchemeName = "字段方案" })["Table"];
            Assert.Equal(new[] { "货号", "数量" }, byName.Select(r => (string)r["FieldName"]));
        }

        [Fact]
        public void Save_as_adds_the_public_copy_when_filter_data_asks_and_exists_by_name_finds_it()
        {
            // Passes CurrentUserID as the saving user and sets SaveToSchemeGoodsPublic to 1, which
            // asks for a public copy of the scheme.
            object Data(string user) => new
            {
                ReportSchemeField = new[] { new { FieldName = "货号", OrderIndex = 1 } },
                FilterData = new[] { new { FilterID = "CurrentUserID", FilterValue = user }, new { FilterID = "SaveToSchemeGoodsPublic", FilterValue = "1" } }
            };
            string id = SaveAs("GoodsOutputSaveAs", "U01", "配货单货品字段选择", Data("U01"));
            Assert.NotEqual("", id);
            // A U01 save that asks for a public copy still lists only U01's own scheme, so no
            // public copy is made for U01.
            Assert.Equal(new[] { id }, List("GoodsOutputSaveAs", "U01").Select(r => (string)r["SchemeID"]));

            SaveAs("GoodsOutputSaveAs", "ADMIN", "配货单货品字段选择", Data("ADMIN"));
            // ADMIN's save adds a public copy named with the 全局方案 suffix, which U01 then sees next
            // to its own; the names are sorted because the order is not checked.
            Assert.Equal(new[] { "配货单货品字段选择", "配货单货品字段选择全局方案" }, List("GoodsOutputSaveAs", "U01").Select(r => (string)r["SchemeName"]).OrderBy(x => x));

            Assert.True((bool)Ok(Scheme + "ExistsBySchemeName", new { SchemeName = "配货单货品字段选择", ModuleID = "GoodsOutputSaveAs", UserNo = "U01" }));
            // U02 sees the public copy, but its name carries the suffix, so an exact-name lookup
            // finds no match for U02.
            Assert.False((bool)Ok(Scheme + "ExistsBySchemeName", new { SchemeName = "配货单货品字段选择", ModuleID = "GoodsOutputSaveAs", UserNo = "U02" }));
        }

        [Fact]
        public void Save_replaces_fields_with_area_field_id_and_is_must_and_the_scheme_data()
        {
            string id = SaveAs("RptSave", "U01", "保存方案", Fields(new { FieldName = "旧栏位", OrderIndex = 1 }));
            Ok(Scheme + "SaveScheme", new
            {
                SchemeID = id,
                SchemeData = new
                {
                    ReportSchemeField = new[] { new { FieldName = "货号", OrderIndex = 1, Area = 3, FieldID = "Goods_No", IsMust = 1 } },
                    ReportSchemeData = new[] { new { Name = "Warehouse", Data = "W01" } }
                }
            });
            DataTable fields = Erp.Query("SELECT FieldName, Area, FieldID, IsMust FROM ReportSchemeField WHERE SchemeID = '" + id + "'");
            // Single() asserts that exactly one field row remains, so the old 旧栏位 row must have
            // been replaced and not just added to.
            Assert.Equal(new object[] { "货号", 3, "Goods_No", 1 }, fields.Rows.Cast<DataRow>().Single().ItemArray);
            Assert.Equal("W01", Erp.Scalar("SELECT Data FROM ReportSchemeData WHERE SchemeID = '" + id + "'"));
        }

        [Fact]
        public void Save_by_a_user_with_the_public_authority_rebuilds_the_public_copy_and_without_it_keeps_only_the_own()
        {
            var fields = new[] { new { FieldName = "品名", OrderIndex = 1 } };
            object Filter(string user) => new[] { new { FilterID = "CurrentUserID", FilterValue = user }, new { FilterID = "SaveToSchemeGoodsPublic", FilterValue = "1" } };

            string own = SaveAs("GoodsOutputSave", "U01", "申请单货品字段选择", Fields());
            Ok(Scheme + "SaveScheme", new { SchemeID = own, SchemeData = new { ReportSchemeField = fields, FilterData = Filter("U01") } });
            // Without the public authority, U01's save leaves only its own scheme in the module.
            Assert.Single(List("GoodsOutputSave", "U01"));

            string admins = SaveAs("GoodsOutputSave", "ADMIN", "申请单货品字段选择", Fields());
            var data = new[] { new { Name = "Date", Data = "2026-12-01" } };
            Ok(Scheme + "SaveScheme", new { SchemeID = admins, SchemeData = new { ReportSchemeField = fields, ReportSchemeData = data, FilterData = Filter("ADMIN") } });
            JToken shared = List("GoodsOutputSave", "ADMIN").Single(r => (string)r["UserNo"] == "Public");
            Assert.Equal("申请单货品字段选择全局方案", (string)shared["SchemeName"]);
            // The public copy is named with the suffix and holds the fields from ADMIN's
            // SaveScheme call, not the empty fields from the save-as.
            Assert.Equal("品名", Erp.Scalar("SELECT FieldName FROM ReportSchemeField WHERE SchemeID = '" + (string)shared["SchemeID"] + "'"));

            Ok(Scheme + "SaveScheme", new { SchemeID = admins, SchemeData = new { ReportSchemeField = fields, ReportSchemeData = data, FilterData = Filter("ADMIN") } });
            // After ADMIN saves again, no ReportSchemeData rows remain under the first public
            // copy's SchemeID, although ADMIN's own save carried data.
            Assert.Equal(0L, System.Convert.ToInt64(Erp.Scalar("SELECT COUNT(1) FROM ReportSchemeData WHERE SchemeID = '" + (string)shared["SchemeID"] + "'")));
        }

        [Fact]
        public void Manage_sets_default_renames_publishes_and_deletes()
        {
            string a = SaveAs("RptManage", "U01", "甲", Fields(new { FieldName = "货号", OrderIndex = 1 })), b = SaveAs("RptManage", "U01", "乙", Fields());
            Assert.True((bool)Ok(Scheme + "SetDefaultScheme", new { ModuleID = "RptManage", UserID = "U01", SchemeID = b }));
            // The default scheme comes first in the list.
            Assert.Equal(b, (string)List("RptManage", "U01")[0]["SchemeID"]);

            Ok(Scheme + "RenameSchemeNameBySchemeID", new { SchemeID = a, SchemeName = "丙" });
            Ok(Scheme + "SaveToBillPublicScheme", new { SchemeID = a, ModuleID = "RptManage", UserID = "U01", bIsPublic = true });
            JToken renamed = List("RptManage", "U01").Single(r => (string)r["SchemeID"] == a);
            Assert.Equal("丙", (string)renamed["SchemeName"]);
            // Publishing moves the scheme to the Public user and sets IsPublic, and the rename
            // made just before it is kept.
            Assert.Equal("Public", (string)renamed["UserNo"]);
            Assert.True((bool)renamed["IsPublic"]);

            Ok(Scheme + "DeleteBySchemeID", new { SchemeID = a });
            Assert.Equal(new[] { b }, List("RptManage", "U01").Select(r => (string)r["SchemeID"]));
            // Deleting a scheme removes its field rows as well as the scheme row.
            Assert.Equal(0L, System.Convert.ToInt64(Erp.Scalar("SELECT COUNT(1) FROM ReportSchemeField WHERE SchemeID = '" + a + "'")));
        }

        [Fact]
        public void Save_and_apply_all_copies_the_goods_fields_to_every_bill_module()
        {
            // An empty SchemeID makes this a new save for GoodsOutputWout; the same goods fields
            // are also applied to U07's schemes in the other bill modules.
            string id = (string)Ok(Scheme + "SaveSchemeAndApplyAll", new
            {
                SchemeID = "", SchemeName = "出货单货品字段选择", ModuleID = "GoodsOutputWout", UserNo = "U07", IsDefault = true,
                SchemeData = new { ReportSchemeField = new[] { new { FieldName = "品牌", OrderIndex = 1, FieldID = "Brand", IsMust = 0 } } }
            });
            Assert.NotEqual("", id);
            string apply = (string)Erp.Scalar("SELECT SchemeID FROM ReportScheme WHERE ModuleID = 'GoodsOutputApply' AND UserNo = 'U07'");
            DataTable fields = Erp.Query("SELECT FieldID FROM ReportSchemeField WHERE SchemeID = '" + apply + "' ORDER BY OrderIndex");
            // The apply module gets its fixed leading fields, with Brand added after them, for
            // seven FieldIDs in OrderIndex order.
            Assert.Equal(new[] { "Goods_no", "Goods_Name", "Quantity", "DpPrice", "DpAmount", "Explain", "Brand" }, fields.Rows.Cast<DataRow>().Select(r => (string)r[0]));
            Assert.Equal(1L, System.Convert.ToInt64(Erp.Scalar("SELECT COUNT(1) FROM ReportScheme a JOIN ReportSchemeField b ON a.SchemeID = b.SchemeID WHERE a.ModuleID = 'GoodsOutputArrival' AND a.UserNo = 'U07' AND b.FieldID = 'TaxRate'")));

            var ds = new DataSet();
            DataTable table = ds.Tables.Add("ReportSchemeField");
            table.Columns.Add("FieldName");
            table.Columns.Add("OrderIndex", typeof(int));
            table.Columns.Add("FieldID");
            table.Columns.Add("IsMust", typeof(int));
            table.Rows.Add("季节", 1, "Season", 0);
            var xml = new MemoryStream();
            using (var zip = new GZipStream(xml, CompressionMode.Compress)) ds.WriteXml(zip, XmlWriteMode.WriteSchema);
            // Calls the BLL method directly with the fields as a GZip-compressed DataSet XML that
            // includes its schema, passing the id from the first save so that scheme is updated
            // rather than added.
            BLL.ReportScheme.SaveSchemeAndApplyAll(id, "出货单货品字段选择", "GoodsOutputWout", "U07", true, xml.ToArray());
            Assert.Equal("季节", Erp.Scalar("SELECT FieldName FROM ReportSchemeField WHERE SchemeID = '" + id + "'"));
            // The Season field must also reach the apply module's scheme.
            Assert.Equal(1L, System.Convert.ToInt64(Erp.Scalar("SELECT COUNT(1) FROM ReportSchemeField WHERE SchemeID = '" + apply + "' AND FieldID = 'Season'")));

            // Builds an ADMIN save whose SaveToSchemeGoodsPublic value is toPublic, so the two
            // calls below differ only in that flag.
            object Admin(string toPublic) => new
            {
                SchemeID = "", SchemeName = "出货单货品字段选择", ModuleID = "GoodsOutputWout", UserNo = "ADMIN", IsDefault = true,
                SchemeData = new
                {
                    ReportSchemeField = new[] { new { FieldName = "品牌", OrderIndex = 1, FieldID = "Brand", IsMust = 0 } },
                    FilterData = new[] { new { FilterID = "CurrentUserID", FilterValue = "ADMIN" }, new { FilterID = "SaveToSchemeGoodsPublic", FilterValue = toPublic } }
                }
            };
            Ok(Scheme + "SaveSchemeAndApplyAll", Admin("1"));
            string shared = (string)Erp.Scalar("SELECT SchemeID FROM ReportScheme WHERE ModuleID = 'GoodsOutputApply' AND UserNo = 'Public'");
            Ok(Scheme + "SaveSchemeAndApplyAll", Admin("0"));
            // After the save with 0, the Public scheme made by the save with 1 has no field rows
            // left.
            Assert.Equal(0L, System.Convert.ToInt64(Erp.Scalar("SELECT COUNT(1) FROM ReportSchemeField WHERE SchemeID = '" + shared + "'")));
        }

        [Fact]
        public void Goods_sizes_give_the_size_grid_and_a_goods_sizes_and_class()
        {
            JToken grid = Ok("Torvoza.Report.Server.BLL.GoodsSize.GetSizeData", new { })["SizeData"];
            // Row 0 of the size grid has names in S1 to S3, and nulls in S4 and S5, which it does
            // not use.
            Assert.Equal(new[] { "S", "M", "L", null, null }, new[] { "S1", "S2", "S3", "S4", "S5" }.Select(s => (string)grid[0][s]));
            Assert.Equal("40", (string)grid[1]["S5"]);

            JToken sizes = Ok("Torvoza.Report.Server.BLL.GoodsSize.GetSizeDataByGoods_No", new { Goods_No = "G1" })["Table"];
            // The order of the returned sizes is not checked, so they are sorted in descending
            // ordinal order, which gives S, M, L.
            Assert.Equal(new[] { "S", "M", "L" }, sizes.Select(r => (string)r["Size"]).OrderByDescending(s => s));
        }
    }
}
