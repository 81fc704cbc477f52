/*
 * Checks the output-item catalogs (dictionaries from field key to caption) and output column lists
 * that OutputItemHelper builds for a given user. The seeded database grants ADMIN every right in
 * RightList and U01 none, so the same calls are compared for both users. Tests that change the
 * schema or ReportOutputItemCustomize reset the helper's static fields by reflection before and,
 * in finally blocks, after their checks. That way the cached values and schema that later tests
 * see are put back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Torvoza.Controls;
using Xunit;

namespace Torvoza.Report.Server.Tests
{
    /// <summary>The output items a report plug-in offers, through OutputItemHelper.</summary>
    [Collection("ERP")]
    public class OutputItemTests
    {
        [Fact]
        public void Catalogs_carry_the_parent_key_caption_prefix_rights_and_version()
        {
            // A catalog's "$Key$" entry holds the bracketed parent caption, while the other
            // entries carry the prefix in their captions. Credit is expected to be missing even
            // for ADMIN.
            var admin = new OutputItemHelper("ADMIN");
            Dictionary<string, string> customer = admin.GetCustomerOutputItem();
            Assert.Equal("[渠道]", customer["$Customer$"]);
            Assert.Equal("渠道期货折扣", customer["Fdiscount"]);
            Assert.False(customer.ContainsKey("Credit"));

            // The first argument names the "$InWarehouse$" key, the second is its bracketed
            // caption and the third prefixes each caption, up to Custom20.
            Dictionary<string, string> inWarehouse = admin.GetWarehouseOutputItem("InWarehouse", "[调入仓库]", "调入");
            Assert.Equal("[调入仓库]", inWarehouse["$InWarehouse$"]);
            Assert.Equal("调入仓库地址", inWarehouse["Address"]);
            Assert.Equal("调入仓库自定义20", inWarehouse["Custom20"]);

            Assert.Equal("供应商名称", admin.GetSupplyOutputItem()["Supply_Na"]);
            Assert.Equal("品牌", admin.GetGoodsOutputItem()["Brand"]);
            Assert.Equal("公司名称", admin.GetCompanyOutputItem()["Company_Na"]);
            Assert.Equal("VIP手机", admin.GetVipOutputItem()["MobileTel"]);
            Assert.Equal("充值抵减VIP手机", admin.GetVipRechargeCreditOutputItem()["MobileTel"]);
            Assert.Equal("营业员性别", admin.GetBusinessManOutputItem()["Sex"]);
            Assert.Equal("[零售订单]", admin.GetRetailOrderOutputItem()["$RetailOrder$"]);
        }

        [Fact]
        public void Catalogs_follow_the_users_rights_and_rights_the_database_does_not_define()
        {
            // U01 holds none of the rights in RightList, so the customer and VIP catalogs are
            // expected to be empty.
            var user = new OutputItemHelper("U01");
            Assert.Empty(user.GetCustomerOutputItem());
            Assert.Empty(user.GetVipOutputItem());
            Dictionary<string, string> goods = user.GetGoodsOutputItem(false);
            Assert.False(goods.ContainsKey("Brand"));
            Assert.True(goods.ContainsKey("Season"));
            Assert.False(goods.ContainsKey("UnitPrice"));
            // Brand and UnitPrice are missing for U01, while Season and eight Definition keys
            // remain.
            Assert.Equal(8, goods.Keys.Count(k => k.StartsWith("Definition")));
        }

        [Fact]
        public void A_version_30_database_gets_no_custom_items()
        {
            // VersionEnum is a private nested type, so its zero value can only be built through
            // Enum.ToObject.
            Type version = typeof(OutputItemHelper).GetNestedType("VersionEnum", System.Reflection.BindingFlags.NonPublic);
            // Dropping this column, together with resetting the cached static version to 0, is
            // what the test treats as a version 30 database.
            Erp.Exec("ALTER TABLE Accounting DROP COLUMN AccountingID");
            try
            {
                Erp.Reset(typeof(OutputItemHelper), "version", Enum.ToObject(version, 0));
                var admin = new OutputItemHelper("ADMIN");
                Assert.False(admin.GetWarehouseOutputItem().ContainsKey("Custom1"));
                var output = new BaseOutputItemSelectProperties();
                admin.AddInputUser(output);
                // For that database, the input date column is expected to be formatted with
                // CONVERT style 120.
                Assert.Equal("CONVERT(VARCHAR(10), A.Input_Date, 120)", output.OutputItems[0].Expression);
            }
            finally
            {
                // The column is restored and the cached version is reset again, so later helpers
                // do not keep this state.
                Erp.Exec("ALTER TABLE Accounting ADD AccountingID VARCHAR(20)");
                Erp.Reset(typeof(OutputItemHelper), "version", Enum.ToObject(version, 0));
            }
        }

        [Fact]
        public void Customize_rows_rename_insert_before_remove_and_gate_by_right()
        {
            // The four rows rename Fax, give Website a caption and insert it before Tel, remove
            // BankID, and make Keyman depend on BrowseCostPrice.
            Erp.Exec(@"
INSERT INTO ReportOutputItemCustomize (ModuleType, FieldName, Caption, BeforeFieldName, RightID, IsRemove) VALUES
    ('Company', 'Fax', '传真号码', NULL, NULL, 0), ('Company', 'Website', '公司网址', 'Tel', NULL, 0),
    ('Company', 'BankID', NULL, NULL, NULL, 1), ('Company', 'Keyman', NULL, NULL, 'BrowseCostPrice', 0)");
            try
            {
                // The customize rows are cached in this static field, so it is cleared to make the
                // new rows take effect.
                Erp.Reset(typeof(OutputItemHelper), "_OutputItemCustomize", null);
                Dictionary<string, string> admin = new OutputItemHelper("ADMIN").GetCompanyOutputItem(false);
                // The expected key order shows Website moved ahead of Tel, BankID gone, and Keyman
                // kept for ADMIN.
                Assert.Equal(new[] { "Company_Na", "Company_abv", "Address", "Website", "Tel", "Fax", "Keyman", "DefaultWarehouse" }, admin.Keys);
                Assert.Equal("传真号码", admin["Fax"]);
                Assert.Equal("公司网址", admin["Website"]);
                // U01 lacks BrowseCostPrice, so Keyman is dropped.
                Assert.False(new OutputItemHelper("U01").GetCompanyOutputItem(false).ContainsKey("Keyman"));
            }
            finally
            {
                // The rows are removed and the cache is cleared again, so other tests get the
                // uncustomized catalog.
                Erp.Exec("DELETE ReportOutputItemCustomize WHERE ModuleType = 'Company'");
                Erp.Reset(typeof(OutputItemHelper), "_OutputItemCustomize", null);
            }
        }

        [Fact]
        public void Output_columns_for_prices_costs_bill_users_and_picture()
        {
            var output = new BaseOutputItemSelectProperties();
            var admin = new OutputItemHelper("ADMIN");
            // The quantity expression is multiplied into the amount columns; for example DpAmount
            // becomes SUM(A.Quantity * GS.UnitPrice), which is not a group column.
            admin.AddDpPrice(output, "A.Quantity");
            admin.AddDpPriceRetailByExpression(output);
            admin.AddPlanCostPrice(output, "A.Quantity");
            admin.AddCostPriceByExpression(output);
            admin.AddBillUser(output);
            admin.AddPicture(output);
            // The 24 names follow the call order: price and amount pairs first, then the input,
            // posting and bookkeeping user columns, then Picture.
            Assert.Equal(new[] { "DpPrice", "DpAmount", "CustomerDpPrice", "CustomerDpAmount", "PlanPrice", "PlanAmount", "MaterialPrice", "MaterialAmount",
                                 "MachiningPrice", "MachiningAmount", "CostPrice", "CostAmount", "Input_Date", "UserNo", "UserName",
                                 "Posted", "PostedDate", "PostUserNo", "PostUserName", "JiZhang", "JiZhangDate", "JiZhangUserNo", "JiZhangUserName", "Picture" },
                         output.OutputItems.Select(i => i.Name));
            // Indexes 1 and 15 are DpAmount and Posted in the list above.
            OutputItem amount = output.OutputItems[1], posted = output.OutputItems[15];
            Assert.Equal(("SUM(A.Quantity * GS.UnitPrice)", false), (amount.Expression, amount.IsGroup));
            Assert.Equal(("审核", "A.Posted"), (posted.Caption, posted.Expression));
            // The ByExpression variants use a #name# placeholder, the same form that
            // GetExpressString produces.
            Assert.Equal("#CostAmount#", output.OutputItems[11].Expression);

            var batch = new BaseOutputItemSelectProperties();
            admin.AddDpPriceBatch(batch, "A.Quantity");
            Assert.Equal(new[] { "GDP.DpPriceByBatch", "SUM(A.Quantity * GDP.DpPriceByBatch)" }, batch.OutputItems.Select(i => i.Expression));

            // The Customer list is expected to include the caption that the customer catalog uses
            // for Fdiscount.
            Assert.Contains("*价", OutputItemHelper.GetExcludeSummaryField());
            Assert.Contains("渠道期货折扣", OutputItemHelper.GetExcludeSummaryField(OutputItemHelper.OutputItemTypeEnum.Customer));
        }

        [Fact]
        public void Price_and_cost_columns_need_their_rights()
        {
            var output = new BaseOutputItemSelectProperties();
            var user = new OutputItemHelper("U01");
            user.AddDpPriceBatch(output, "A.Quantity");
            user.AddPlanCostPriceByExpression(output);
            user.AddCostPrice(output, "A.Quantity");
            // U01 holds none of the price or cost rights, so none of the three calls adds a
            // column.
            Assert.Empty(output.OutputItems);
        }
    }
}
