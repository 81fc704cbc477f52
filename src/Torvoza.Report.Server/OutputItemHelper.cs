/*
 * Builds report output-item maps for warehouses, customers, suppliers, goods, companies, VIP
 * members, salespeople and retail orders, and adds shared price, cost, bill-user and picture items
 * to a BaseOutputItemSelectProperties. Each map links a column name or SQL expression, where ##
 * precedes each column name, to a Chinese caption. Each builder normalizes an optional parent key
 * and adds items gated by user rights, column probes and schema version. It then prefixes captions
 * and applies rows of the customization table, which can rename, remove, append or insert items.
 * The schema version and that table are static, set by the first constructor call and the first
 * read, and shared by every instance.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Torvoza.Core;
using Torvoza.Fgs.DAL;
using Torvoza.Report.Server.DAL;
using Torvoza.Json;
using System.Collections.Generic;
using Torvoza.Common.Dal;
using Torvoza.Controls;
using Torvoza.Common;
using Torvoza.Eip.DAL;
using Microsoft.VisualBasic;

namespace Torvoza.Report.Server
{
    /// <summary>
    /// An instance holds only the user number for right checks. The version flag and customization
    /// table it reads are static, so every instance in the process sees the same values.
    /// </summary>
    public class OutputItemHelper
    {
        /// <summary>
        /// Cache for the whole customization table. It stays null until OutputItemCustomize is
        /// first read, and no member of this class resets it, so later edits to the table are not
        /// picked up.
        /// </summary>
        private static DataTable _OutputItemCustomize;
        public static DataTable OutputItemCustomize
        {
            get
            {
                // Loads on first access. If SelectAll returns null, the field stays null, the load
                // is tried again on the next read, and CustomizeOutputItem skips customization for
                // that call.
                if (_OutputItemCustomize == null)
                    _OutputItemCustomize = ReportOutputItemCustomize.SelectAll();
                return _OutputItemCustomize;
            }
        }

        /// <summary>
        /// User number passed to every Right.IsHaveRight call and to the custom-field count
        /// lookups. The parameterless constructor passes an empty string on as is.
        /// </summary>
        public string UserNo { set; get; }

        /// <summary>
        /// Chains to the main constructor with an empty user number, so the one-time version
        /// detection still runs.
        /// </summary>
        public OutputItemHelper() : this("")
        {
        }

        public OutputItemHelper(string userNo)
        {
            this.UserNo = userNo;

            // Detection runs only while the shared flag is None, so the first instance constructed
            // decides the version for every later instance in the process.
            if (version == VersionEnum.None)
            {
                // The AccountingID column in the Accounting table is the schema marker: found
                // means V31, missing means V30. Because every constructor path reaches this check,
                // version is never None by the time an instance method runs.
                if (Generic.ExistColumn("Accounting", "AccountingID"))
                    version = VersionEnum.V31;
                else
                    version = VersionEnum.V30;
            }
        }


        /// <summary>
        /// None only until the first constructor finishes. V30 and V31 choose between column sets,
        /// right bypasses and date widths in the builders and user helpers below.
        /// </summary>
        private enum VersionEnum
        {
            None = 0,
            V30 = 1,
            V31 = 2,
        }

        /// <summary>
        /// Static and shared by all instances. Once set to V30 or V31, no code here changes it
        /// back.
        /// </summary>
        private static VersionEnum version = VersionEnum.None;

        /// <summary>
        /// Chooses which caption list GetExcludeSummaryField returns.
        /// </summary>
        public enum OutputItemTypeEnum
        {
            Customer,                               //渠道
            Goods,                                  //货品
        }

        /// <summary>
        /// 仓库字段自动替换算法
        /// </summary>

        //输出项map，String 显示内容与数据库列名的对应
        public Dictionary<string, string> GetWarehouseOutputItem(bool isContainsParentNode = true)
        {
            // With a parent node, the map starts with key $Warehouse$ and caption [仓库]. Without
            // one, no parent entry is added. Both forms use an empty caption prefix.
            if (isContainsParentNode)
                return GetWarehouseOutputItem("$Warehouse$", "[仓库]", "");
            else
                return GetWarehouseOutputItem("", "", "");
        }

        /// <summary>
        /// parentKey may be bare or already wrapped in dollar signs. captionPrefix is prepended to
        /// every non-parent caption, so with prefix A the caption 仓库地址 becomes A仓库地址. Keys are
        /// compared ignoring case, so adding two keys that differ only in case makes Dictionary.Add
        /// throw.
        /// </summary>
        public Dictionary<string, string> GetWarehouseOutputItem(string parentKey, string parentCaption, string captionPrefix)
        {
            parentKey = ConvertParentKey(parentKey);
            // OrdinalIgnoreCase lets lookups such as ContainsKey("address") during customization
            // match the Address entry. OutputDataInsert keeps the same comparer when it rebuilds
            // the map.
            Dictionary<string, string> retOutputData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //输出项map，String 显示内容与数据库列名的对应
            if (!string.IsNullOrEmpty(parentKey))
            {
                // The parent entry goes in first. Its dollar-wrapped key makes
                // UpdateOutputItemCaption leave its caption unprefixed.
                retOutputData.Add(parentKey, parentCaption);
            }
            retOutputData.Add("Address", "仓库地址");
            retOutputData.Add("Tele", "仓库电话");
            retOutputData.Add("Zipcode", "仓库邮编");
            retOutputData.Add("KeyMan", "仓库联系人");
            retOutputData.Add("E_mail", "仓库电子邮件");
            retOutputData.Add("Fax", "仓库传真");
            retOutputData.Add("Region", "仓库区域");
            retOutputData.Add("AllowMinusStock", "仓库是否允许负库存");
            retOutputData.Add("Tag", "仓库是否为虚拟仓");

            // Company_ID is listed as a raw column and also passed to dbo.GetCompanyAbvByID and
            // dbo.GetCompanyNameByID in the next two keys. The three keys differ, so they coexist.
            retOutputData.Add("Company_ID", "仓库公司编号");
            retOutputData.Add("dbo.GetCompanyAbvByID(##Company_ID)", "仓库公司简称");
            retOutputData.Add("dbo.GetCompanyNameByID(##Company_ID)", "仓库公司名称");

            retOutputData.Add("ChannelID", "仓库上级渠道");
            retOutputData.Add("AccountCustomer_ID", "仓库应收归集户口");
            //用于老数据版本时不显示自定义
            if (version.Equals(VersionEnum.V31))
            {
                //自定义输出
                retOutputData.Add("Custom1", "仓库自定义1");
                // Together with Custom1 just above, Custom1 to Custom20 are listed only on a V31
                // schema. On V30 none appear, though a customization row naming one of them would
                // still add it as a missing field.
                retOutputData.Add("Custom2", "仓库自定义2");
                retOutputData.Add("Custom3", "仓库自定义3");
                retOutputData.Add("Custom4", "仓库自定义4");
                retOutputData.Add("Custom5", "仓库自定义5");
                retOutputData.Add("Custom6", "仓库自定义6");
                retOutputData.Add("Custom7", "仓库自定义7");
                retOutputData.Add("Custom8", "仓库自定义8");
                retOutputData.Add("Custom9", "仓库自定义9");
                retOutputData.Add("Custom10", "仓库自定义10");
                retOutputData.Add("Custom11", "仓库自定义11");
                retOutputData.Add("Custom12", "仓库自定义12");
                retOutputData.Add("Custom13", "仓库自定义13");
                retOutputData.Add("Custom14", "仓库自定义14");
                retOutputData.Add("Custom15", "仓库自定义15");
                retOutputData.Add("Custom16", "仓库自定义16");
                retOutputData.Add("Custom17", "仓库自定义17");
                retOutputData.Add("Custom18", "仓库自定义18");
                retOutputData.Add("Custom19", "仓库自定义19");
                retOutputData.Add("Custom20", "仓库自定义20");
            }

            // Prefixing comes before customization, so CustomizeOutputItem compares its own
            // prefixed captions against values that already carry captionPrefix.
            UpdateOutputItemCaption(retOutputData, captionPrefix);

            //自定义输出处理
            CustomizeOutputItem("Warehouse", captionPrefix, ref retOutputData);

            // retOutputData may be a new dictionary here, because CustomizeOutputItem replaces it
            // through ref whenever it inserts an item before another.
            return retOutputData;
        }

        /// <summary>
        /// 渠道字段自动替换算法
        /// </summary>

        //输出项map，String 显示内容与数据库列名的对应
        public Dictionary<string, string> GetCustomerOutputItem(bool isContainsParentNode = true)
        {
            // With a parent node, the customer map starts with $Customer$ and caption [渠道].
            if (isContainsParentNode)
                return GetCustomerOutputItem("$Customer$", "[渠道]", "");
            else
                return GetCustomerOutputItem("", "", "");
        }

        /// <summary>
        /// Several entries depend on rights of UserNo and on the detected version, so two users can
        /// get different maps from the same call.
        /// </summary>
        public Dictionary<string, string> GetCustomerOutputItem(string parentKey, string parentCaption, string captionPrefix)
        {
            parentKey = ConvertParentKey(parentKey);
            Dictionary<string, string> retOutputData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //输出项map，String 显示内容与数据库列名的对应
            if (!string.IsNullOrEmpty(parentKey))
            {
                // The view right is checked only when a parent node is requested. A denied user
                // gets an empty map with no parent entry. The call without a parent key skips this
                // check entirely.
                if (Right.IsHaveRight(UserNo, "ReportShowCustomerOutItem") == false)
                    return retOutputData;
                retOutputData.Add(parentKey, parentCaption);
            }

            bool IsCustomerRegionLinkage = OptionsSetNet.GetOptionDataByName("IsCustomerRegionLinkage") == "1";
            // The key [Group] keeps its brackets, so a customization row must name [Group], not
            // Group, to rename or remove it.
            retOutputData.Add("Customer_Na", "渠道名称");
            retOutputData.Add("Region", "区域");
            retOutputData.Add("[Group]", "组");
            retOutputData.Add("Mathod", "经营方式");
            retOutputData.Add("Country", "渠道国家");
            retOutputData.Add("Province", "渠道省份");
            retOutputData.Add("City", "渠道城市");
            retOutputData.Add("District", "渠道地区");
            retOutputData.Add("Level", "渠道级别");
            retOutputData.Add("Sort", "渠道类别");
            retOutputData.Add("VipUseGroup", "会员使用组");
            // Expression keys carry ## before the column they read. The same column can appear
            // both as a plain key and inside an expression key without a duplicate-key clash.
            retOutputData.Add("dbo.f_GetCustStockQueryGroup(##Customer_ID)", "库存查询组");
            retOutputData.Add("BusinessManGroup", "营业员使用组");
            retOutputData.Add("VipStoredGroup", "储值使用组");
            // On a V30 schema the legal-person column is always listed. On V31 only holders of
            // Customer_Fictitious see it.
            if (Right.IsHaveRight(UserNo, "Customer_Fictitious") || version == VersionEnum.V30)
                retOutputData.Add("FictitiousPerson", "渠道法人");
            retOutputData.Add("Address", "渠道地址");
            retOutputData.Add("Mobile", "手机");
            retOutputData.Add("Tel1", "渠道电话一");
            retOutputData.Add("Tel2", "渠道电话二");
            retOutputData.Add("Zipcode", "渠道邮政编码");
            retOutputData.Add("Fax", "渠道传真");
            retOutputData.Add("KeyMan", "渠道联系人");
            retOutputData.Add("EMail", "渠道电子邮件");
            retOutputData.Add("SaleTarget", "渠道销售目标");
            retOutputData.Add("Fee", "渠道经营费用");
            retOutputData.Add("Area", "渠道经营面积");
            retOutputData.Add("DealinPattern", "渠道经营模式");
            retOutputData.Add("Company_ID", "渠道公司编号");
            retOutputData.Add("dbo.GetCompanyAbvByID(##Company_ID)", "渠道公司简称");
            retOutputData.Add("dbo.GetCompanyNameByID(##Company_ID)", "渠道公司名称");
            retOutputData.Add("Item", "渠道项目");
            retOutputData.Add("SaleMan", "渠道业务员");
            retOutputData.Add("PropertyLevel", "道具级别");
            // The credit limit is listed only for holders of AgentCustomer-Credit, whatever the
            // version.
            if (Right.IsHaveRight(UserNo, "AgentCustomer-Credit"))
            {
                retOutputData.Add("Credit", "渠道信用额度");
            }
            // Style 120 renders yyyy-mm-dd hh:mi:ss, and VARCHAR(10) keeps only the first ten
            // characters, the yyyy-mm-dd part.
            retOutputData.Add("CONVERT(VARCHAR(10), ##PractiseDate, 120)", "渠道开业时间");
            retOutputData.Add("CONVERT(VARCHAR(10), ##ShutOutDate, 120)", "渠道停业时间");
            retOutputData.Add("Deposit", "渠道保证金");
            // The ten discount and exchange items need BrowseCostPrice with the Audit action.
            // Several of their captions also appear in the Customer list of
            // GetExcludeSummaryField.
            if (Right.IsHaveRight(UserNo, "BrowseCostPrice", Right.RightAction.Audit))
            {
                retOutputData.Add("Fdiscount", "渠道期货折扣");
                retOutputData.Add("Discount", "渠道补货折扣");
                retOutputData.Add("PuDiscount", "渠道铺货折扣");
                retOutputData.Add("MaiDiscount", "渠道买断折扣");
                retOutputData.Add("QiExchangeRate", "渠道期货交换率");
                retOutputData.Add("QiExchangeCyc", "渠道期货交换周期");
                retOutputData.Add("BuExchangeRate", "渠道补货交换率");
                retOutputData.Add("BuExchangeCyc", "渠道补货交换周期");
                retOutputData.Add("PuExchangeRate", "渠道铺货交换率");
                retOutputData.Add("PuExchangeCyc", "渠道铺货交换周期");
            }
            retOutputData.Add("DpPriceType", "渠道吊牌价类型");
            retOutputData.Add("BalancePriceType", "渠道结算标准价");
            retOutputData.Add("ParentChannelID", "渠道上级渠道");
            // ParentChannelID and AccountCustomer_ID each appear as a raw column plus two
            // expressions that pass it to the short-name and name functions, giving three keys per
            // column.
            retOutputData.Add("dbo.GetCustomerAbbrevByID(##ParentChannelID)", "渠道上级渠道简称");
            retOutputData.Add("dbo.GetCustomerNaByID(##ParentChannelID)", "渠道上级渠道名称");
            retOutputData.Add("AccountCustomer_ID", "渠道应收归集户口");
            retOutputData.Add("dbo.GetCustomerAbbrevByID(##AccountCustomer_ID)", "渠道应收归集户口简称");
            retOutputData.Add("dbo.GetCustomerNaByID(##AccountCustomer_ID)", "渠道应收归集户口名称");
            retOutputData.Add("MarketPlaceDiscount", "商场扣点");
            retOutputData.Add("Remark", "渠道备注");
            // Definition columns are added only on V31. Their number comes from the per-user
            // count, not a fixed twenty.
            if (version.Equals(VersionEnum.V31))
            {
                int DefinitionCount = Commons.getCustomerDefinitionCount(UserNo);
                // The loop runs from 1 through the count. A count of 3 adds Definition1 to
                // Definition3; a count of 0 or less adds none.
                for (int i = 1; i <= DefinitionCount; i++)
                    retOutputData.Add(string.Format("Definition{0}", i), string.Format("渠道自定义{0}", i));
            }


            // Customization follows only when captionPrefix is empty. A prefixed customer map
            // keeps the built-in captions and skips table-driven renames, removals and RightID
            // checks.
            UpdateOutputItemCaption(retOutputData, captionPrefix);

            //自定义输出处理
            if (string.IsNullOrEmpty(captionPrefix)) // 渠道部分有嵌套,不自定义
                CustomizeOutputItem("Customer", captionPrefix, ref retOutputData);

            return retOutputData;
        }

        /// <summary>
        /// 供应商字段自动替换算法
        /// </summary>

        //输出项map，String 显示内容与数据库列名的对应
        public Dictionary<string, string> GetSupplyOutputItem(bool isContainsParentNode = true)
        {
            // With a parent node, the supplier map starts with $Supply$ and caption [供应商].
            if (isContainsParentNode)
                return GetSupplyOutputItem("$Supply$", "[供应商]", "");
            else
                return GetSupplyOutputItem("", "", "");
        }

        /// <summary>
        /// Same shape as the warehouse builder, with a view-right check on the parent node like the
        /// customer builder.
        /// </summary>
        public Dictionary<string, string> GetSupplyOutputItem(string parentKey, string parentCaption, string captionPrefix)
        {
            parentKey = ConvertParentKey(parentKey);
            Dictionary<string, string> retOutputData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //输出项map，String 显示内容与数据库列名的对应
            if (!string.IsNullOrEmpty(parentKey))
            {
                // Checked only when a parent key is given. Denial returns an empty map.
                if (Right.IsHaveRight(UserNo, "ReportShowSupplyOutItem") == false)
                    return retOutputData;
                retOutputData.Add(parentKey, parentCaption);
            }

            retOutputData.Add("Supply_Na", "供应商名称");
            retOutputData.Add("ShutOut", "停用");
            retOutputData.Add("Address", "供应商地址");
            retOutputData.Add("Tele1", "供应商电话一");
            retOutputData.Add("Tele2", "供应商电话二");
            retOutputData.Add("Zipcode", "供应商邮编");
            retOutputData.Add("Fax", "供应商传真");
            retOutputData.Add("KeyMan", "供应商联系人");
            retOutputData.Add("E_mail", "供应商电子邮件");
            retOutputData.Add("Bank", "供应商开户行");
            retOutputData.Add("Accounts", "供应商银行帐号");
            retOutputData.Add("AccountsName", "供应商开户姓名");
            retOutputData.Add("WebAddress", "供应商网址");
            retOutputData.Add("Status", "供应商状态");
            // The CAST to VARCHAR(4000) returns at most the first 4000 characters of Remark.
            retOutputData.Add("CAST(##Remark AS VARCHAR(4000))", "供应商备注");
            retOutputData.Add("Recipients", "供应商收件人");
            retOutputData.Add("Region", "供应商区域");
            retOutputData.Add("[Group]", "供应商组");
            retOutputData.Add("Province", "供应商省");
            retOutputData.Add("City", "供应商城市");
            retOutputData.Add("[Sort]", "供应商类别");
            // Supplier tax rate needs BrowseCostPrice with the Audit action.
            if (Right.IsHaveRight(UserNo, "BrowseCostPrice", Right.RightAction.Audit))
                retOutputData.Add("TaxRate", "供应商税率");
            retOutputData.Add("Company_ID", "供应商公司编号");
            retOutputData.Add("dbo.GetCompanyAbvByID(##Company_ID)", "供应商公司简称");
            retOutputData.Add("dbo.GetCompanyNameByID(##Company_ID)", "供应商公司名称");
            retOutputData.Add("Xingzhi", "供应商性质");
            retOutputData.Add("ProcessUser", "供应商跟单人");
            //用于老数据版本时不显示自定义
            if (version.Equals(VersionEnum.V31))
            {
                //自定义输出
                retOutputData.Add("Definition1", "供应商自定义1");
                // With Definition1 just above, twenty fixed Definition columns are listed, only on
                // V31. Unlike customers and goods, the count does not come from a per-user
                // setting.
                retOutputData.Add("Definition2", "供应商自定义2");
                retOutputData.Add("Definition3", "供应商自定义3");
                retOutputData.Add("Definition4", "供应商自定义4");
                retOutputData.Add("Definition5", "供应商自定义5");
                retOutputData.Add("Definition6", "供应商自定义6");
                retOutputData.Add("Definition7", "供应商自定义7");
                retOutputData.Add("Definition8", "供应商自定义8");
                retOutputData.Add("Definition9", "供应商自定义9");
                retOutputData.Add("Definition10", "供应商自定义10");
                retOutputData.Add("Definition11", "供应商自定义11");
                retOutputData.Add("Definition12", "供应商自定义12");
                retOutputData.Add("Definition13", "供应商自定义13");
                retOutputData.Add("Definition14", "供应商自定义14");
                retOutputData.Add("Definition15", "供应商自定义15");
                retOutputData.Add("Definition16", "供应商自定义16");
                retOutputData.Add("Definition17", "供应商自定义17");
                retOutputData.Add("Definition18", "供应商自定义18");
                retOutputData.Add("Definition19", "供应商自定义19");
                retOutputData.Add("Definition20", "供应商自定义20");
            }

            // Supplier customization runs for both prefixed and unprefixed maps, unlike the
            // customer builder.
            UpdateOutputItemCaption(retOutputData, captionPrefix);

            //自定义输出处理
            CustomizeOutputItem("Supply", captionPrefix, ref retOutputData);

            return retOutputData;
        }

        /// <summary>
        /// 货品字段自动替换算法
        /// </summary>
        //输出项map，String 显示内容与数据库列名的对应
        public Dictionary<string, string> GetGoodsOutputItem(bool isContainsParentNode = true)
        {
            // With a parent node, the goods map starts with $Goods$ and caption [货品].
            if (isContainsParentNode)
                return GetGoodsOutputItem("$Goods$", "[货品]", "");
            else
                return GetGoodsOutputItem("", "", "");
        }

        /// <summary>
        /// There is no view-right check on the parent node. Many items depend on
        /// Generic.ExistColumn probes of the Goods table and on price rights.
        /// </summary>
        public Dictionary<string, string> GetGoodsOutputItem(string parentKey, string parentCaption, string captionPrefix)
        {
            parentKey = ConvertParentKey(parentKey);
            Dictionary<string, string> retOutputData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //输出项map，String 显示内容与数据库列名的对应
            if (!string.IsNullOrEmpty(parentKey))
            {
                retOutputData.Add(parentKey, parentCaption);
            }
            retOutputData.Add("HelpRemember", "助记码");
            // Each optional Goods column is added only when ExistColumn reports it. The expression
            // key that reads the column is gated with it, so no expression here refers to a column
            // the probe did not find.
            if (Generic.ExistColumn("Goods", "BarCodeSchemeID"))
            {
                retOutputData.Add("BarCodeSchemeID", "条码生成规则编号");
                retOutputData.Add("dbo.GetBarCodeSchemeNameByID(##BarCodeSchemeID)", "条码生成规则名称");
            }
            if (Generic.ExistColumn("Goods", "GoodsSchemeID"))
            {
                retOutputData.Add("GoodsSchemeID", "货号生成规则编号");
                retOutputData.Add("dbo.GetGoodsSchemeNameByID(##GoodsSchemeID)", "货号生成规则名称");
            }
            // Brand and year use the four-argument right check and have no version bypass.
            if (Right.IsHaveRight(UserNo, "Agoods_Brand", Right.RightAction.Audit, true))
                retOutputData.Add("Brand", "品牌");
            retOutputData.Add("Category", "类别");
            retOutputData.Add("Category2", "二级类别");
            retOutputData.Add("Range", "系列");
            retOutputData.Add("Pattern", "款型");
            retOutputData.Add("Item", "项目");
            retOutputData.Add("Authorisation", "授权");
            retOutputData.Add("Sex", "性别");
            // Season uses the same kind of check, but on V30 it is listed without it.
            if (Right.IsHaveRight(UserNo, "Agoods_Season", Right.RightAction.Audit, true) ||
                version == VersionEnum.V30)
                retOutputData.Add("Season", "季节");
            if (Right.IsHaveRight(UserNo, "AGoods_Year", Right.RightAction.Audit, true))
                retOutputData.Add("Year", "年份");
            retOutputData.Add("Property", "属性");
            retOutputData.Add("XingZhi", "货品性质");
            retOutputData.Add("Unit", "单位");
            // VARCHAR(10) with style 120 keeps only the yyyy-mm-dd part of NewOld.
            retOutputData.Add("CONVERT(VARCHAR(10),##NewOld,120)", "上货日期");
            retOutputData.Add("Designer", "设计师");
            retOutputData.Add("Material", "面料");
            retOutputData.Add("Material1", "面料1");
            retOutputData.Add("Material2", "面料2");
            retOutputData.Add("Material3", "面料3");
            retOutputData.Add("InsideMaterial", "里料成分");
            retOutputData.Add("FillMaterial", "填充成分");
            retOutputData.Add("DpPart", "吊牌成份");
            retOutputData.Add("GoodsDate", "货期");
            retOutputData.Add("ReturnCycle", "回货周期");
            retOutputData.Add("BackCycle", "返单周期");
            retOutputData.Add("CONVERT(VARCHAR(10), ##EstimatedDeliveryDate, 120)", "预计交货日期");
            // The manufacturer number is right-gated on V31 and always listed on V30.
            if (Right.IsHaveRight(UserNo, "Agoods_ManuFacturer") ||
                version == VersionEnum.V30)
            {
                retOutputData.Add("Manufacturer", "厂家编号");
            }
            retOutputData.Add("ProducingArea", "产地");
            retOutputData.Add("Executestandard", "执行标准");
            retOutputData.Add("Reserve1", "折扣类别");
            retOutputData.Add("Reserve2", "换货类别");
            retOutputData.Add("Reserve3", "客户");
            retOutputData.Add("Reserve4", "保留字段4");
            // Like the scheme columns above, SafeCategory, ListingBand, SizeTypeID2 and
            // WashingWaysGroup_no appear only when their columns exist.
            if (Generic.ExistColumn("Goods", "SafeCategory"))
                retOutputData.Add("SafeCategory", "安全类别");
            if (Generic.ExistColumn("Goods", "ListingBand"))
                retOutputData.Add("ListingBand", "上市波段");
            retOutputData.Add("SizeTypeID", "号型编号");
            if (Generic.ExistColumn("Goods", "SizeTypeID2"))
                retOutputData.Add("SizeTypeID2", "号型编号2");
            if (Generic.ExistColumn("Goods", "WashingWaysGroup_no"))
                retOutputData.Add("WashingWaysGroup_no", "洗涤方式组");
            retOutputData.Add("Size_class", "尺码类别");
            retOutputData.Add("Input_Date", "货品录入日期");
            // Definition1 to Definition8 are listed on every version. The other builders list
            // their definition columns only on V31.
            retOutputData.Add("Definition1", "自定义1");
            retOutputData.Add("Definition2", "自定义2");
            retOutputData.Add("Definition3", "自定义3");
            retOutputData.Add("Definition4", "自定义4");
            retOutputData.Add("Definition5", "自定义5");
            retOutputData.Add("Definition6", "自定义6");
            retOutputData.Add("Definition7", "自定义7");
            retOutputData.Add("Definition8", "自定义8");

            //用于老数据版本时不显示自定义
            if (version.Equals(VersionEnum.V31))
            {
                // The count comes from the per-user setting. The loop starts at 9 because 1 to 8
                // are already present and Dictionary.Add would throw on a repeat. A count of 12
                // adds Definition9 to Definition12; a count of 8 or less adds nothing.
                int DefinitionCount = Commons.getGoodsDefinitionCount(UserNo);
                for (int i = 9; i <= DefinitionCount; i++)
                    retOutputData.Add(string.Format("Definition{0}", i), string.Format("自定义{0}", i));
            }
            retOutputData.Add("GoodsRemark", "货品备注");
            // Supplier number and supplier names are gated by separate rights on V31 and shown
            // without a check on V30.
            if (Right.IsHaveRight(UserNo, "Agoods_Supply_No") ||
                version == VersionEnum.V30)
            {
                retOutputData.Add("Supply_No", "货品供应商编号");
            }
            if (Right.IsHaveRight(UserNo, "Agoods_Supply_Name") ||
                version == VersionEnum.V30)
            {
                retOutputData.Add("dbo.GetSupplyAbvByID(##Supply_No)", "货品供应商简称");
                retOutputData.Add("dbo.GetSupplyNameByID(##Supply_No)", "货品供应商名称");
            }
            // Each price below has its own right. BrowseCostPrice, BrowseWholeSalePrice and
            // BrowseDpPrice use the two-argument Audit form; the four Goods*Price rights use the
            // four-argument form.
            if (Right.IsHaveRight(UserNo, "BrowseCostPrice", Right.RightAction.Audit))
                retOutputData.Add("TaxRate", "货品税率");
            if (Right.IsHaveRight(UserNo, "BrowseWholeSalePrice", Right.RightAction.Audit))
                retOutputData.Add("WholeSalePrice", "进货价");
            if (Right.IsHaveRight(UserNo, "GoodsQiPrice", Right.RightAction.Audit, true))
                retOutputData.Add("QiPrice", "期货价");
            if (Right.IsHaveRight(UserNo, "GoodsBuPrice", Right.RightAction.Audit, true))
                retOutputData.Add("BuPrice", "补货价");
            if (Right.IsHaveRight(UserNo, "GoodsPuPrice", Right.RightAction.Audit, true))
                retOutputData.Add("PuPrice", "铺货价");
            if (Right.IsHaveRight(UserNo, "GoodsMaiPrice", Right.RightAction.Audit, true))
                retOutputData.Add("MaiPrice", "买断价");
            // BrowseDpPrice controls both the tag price and the price-segment expression built
            // from it.
            if (Right.IsHaveRight(UserNo, "BrowseDpPrice", Right.RightAction.Audit))
            {
                retOutputData.Add("dbo.[GetPriceSegmentByPrice](##UnitPrice)", "价格段");
                retOutputData.Add("UnitPrice", "吊牌价");
            }
            // DpPrice2 to DpPrice12 each need their own right of the same name. No DpPrice1 item
            // is listed.
            if (Right.IsHaveRight(UserNo, "DpPrice2", Right.RightAction.Audit))
                retOutputData.Add("DpPrice2", "吊牌价2");
            if (Right.IsHaveRight(UserNo, "DpPrice3", Right.RightAction.Audit))
                retOutputData.Add("DpPrice3", "吊牌价3");
            if (Right.IsHaveRight(UserNo, "DpPrice4", Right.RightAction.Audit))
                retOutputData.Add("DpPrice4", "吊牌价4");
            if (Right.IsHaveRight(UserNo, "DpPrice5", Right.RightAction.Audit))
                retOutputData.Add("DpPrice5", "吊牌价5");
            if (Right.IsHaveRight(UserNo, "DpPrice6", Right.RightAction.Audit))
                retOutputData.Add("DpPrice6", "吊牌价6");
            if (Right.IsHaveRight(UserNo, "DpPrice7", Right.RightAction.Audit))
                retOutputData.Add("DpPrice7", "吊牌价7");
            if (Right.IsHaveRight(UserNo, "DpPrice8", Right.RightAction.Audit))
                retOutputData.Add("DpPrice8", "吊牌价8");
            if (Right.IsHaveRight(UserNo, "DpPrice9", Right.RightAction.Audit))
                retOutputData.Add("DpPrice9", "吊牌价9");
            if (Right.IsHaveRight(UserNo, "DpPrice10", Right.RightAction.Audit))
                retOutputData.Add("DpPrice10", "吊牌价10");
            if (Right.IsHaveRight(UserNo, "DpPrice11", Right.RightAction.Audit))
                retOutputData.Add("DpPrice11", "吊牌价11");
            if (Right.IsHaveRight(UserNo, "DpPrice12", Right.RightAction.Audit))
                retOutputData.Add("DpPrice12", "吊牌价12");
            // The suggested retail price depends only on the column probe, not on a right.
            if (Generic.ExistColumn("Goods", "RecommendUnitPrice"))
                retOutputData.Add("RecommendUnitPrice", "建议零售价");
            // Goods customization runs only on V31. On V30 the customization table is not
            // consulted for goods.
            UpdateOutputItemCaption(retOutputData, captionPrefix);

            //自定义输出处理
            if (version.Equals(VersionEnum.V31))
                CustomizeOutputItem("Goods", captionPrefix, ref retOutputData);

            return retOutputData;
        }
        /// <summary>
        /// 公司返回数据项
        /// </summary>
        public Dictionary<string, string> GetCompanyOutputItem(bool isContainsParentNode = true)
        {
            // With a parent node, the company map starts with $Company$ and caption [公司].
            if (isContainsParentNode)
                return GetCompanyOutputItem("$Company$", "[公司]", "");
            else
                return GetCompanyOutputItem("", "", "");
        }

        /// <summary>
        /// 公司返回输出项
        /// </summary>
        public Dictionary<string, string> GetCompanyOutputItem(string parentKey, string parentCaption, string captionPrefix)
        {
            // The company builder has no right or version checks. Its eight items are fixed before
            // customization.
            parentKey = ConvertParentKey(parentKey);
            Dictionary<string, string> retOutputData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //输出项map，String 显示内容与数据库列名的对应
            if (!string.IsNullOrEmpty(parentKey))
            {
                retOutputData.Add(parentKey, parentCaption);
            }
            retOutputData.Add("Company_Na", "公司名称");
            retOutputData.Add("Company_abv", "公司简称");
            retOutputData.Add("Address", "公司地址");
            retOutputData.Add("Tel", "公司电话");
            retOutputData.Add("Fax", "公司传真");
            retOutputData.Add("Keyman", "公司联系人");
            retOutputData.Add("DefaultWarehouse", "默认仓库");
            retOutputData.Add("BankID", "银行");

            // CustomizeOutputItem has no module prefix for Company, so table captions are used
            // with only captionPrefix in front.
            UpdateOutputItemCaption(retOutputData, captionPrefix);

            //自定义输出处理
            CustomizeOutputItem("Company", captionPrefix, ref retOutputData);

            return retOutputData;
        }
        /// <summary>
        /// 会员字段自动替换算法
        /// </summary>

        //输出项map，String 显示内容与数据库列名的对应
        public Dictionary<string, string> GetVipOutputItem(bool isContainsParentNode = true)
        {
            // With a parent node, the VIP map starts with $Vip$ and caption [会员].
            if (isContainsParentNode)
                return GetVipOutputItem("$Vip$", "[会员]", "");
            else
                return GetVipOutputItem("", "", "");
        }

        public Dictionary<string, string> GetVipRechargeCreditOutputItem(bool isContainsParentNode = true)
        {
            // Reuses the VIP builder with prefix 充值抵减, so VIP地址 becomes 充值抵减VIP地址. Without a
            // parent node the prefix is dropped too, and the result matches
            // GetVipOutputItem(false).
            if (isContainsParentNode)
                return GetVipOutputItem("$Vip$", "[充值抵减会员]", "充值抵减");
            else
                return GetVipOutputItem("", "", "");
        }

        /// <summary>
        /// The view-right check guards only calls that include a parent node.
        /// </summary>
        public Dictionary<string, string> GetVipOutputItem(string parentKey, string parentCaption, string captionPrefix)
        {
            parentKey = ConvertParentKey(parentKey);
            Dictionary<string, string> retOutputData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //输出项map，String 显示内容与数据库列名的对应
            if (!string.IsNullOrEmpty(parentKey))
            {
                if (Right.IsHaveRight(UserNo, "ReportShowVipOutItem") == false)
                    return retOutputData;
                retOutputData.Add(parentKey, parentCaption);
            }
            // Customer_ID and OriginalCustomer are each passed to dbo.GetCustomerByID together
            // with a column-name literal, one key per requested attribute.
            retOutputData.Add("Customer_ID", "VIP发卡渠道");
            retOutputData.Add("dbo.GetCustomerByID(##Customer_ID, 'Abbrev')", "VIP发卡渠道简称");
            retOutputData.Add("OriginalCustomer", "VIP注册渠道");
            retOutputData.Add("dbo.GetCustomerByID(##OriginalCustomer, 'Customer_na')", "VIP注册渠道名称");
            retOutputData.Add("dbo.GetCustomerByID(##OriginalCustomer, 'Abbrev')", "VIP注册渠道简称");
            retOutputData.Add("dbo.GetCustomerByID(##OriginalCustomer, 'FictitiousPerson')", "VIP注册渠道法人");
            retOutputData.Add("dbo.GetCustomerByID(##OriginalCustomer, 'ParentChannelID')", "VIP注册渠道上级渠道");
            retOutputData.Add("Address", "VIP地址");
            retOutputData.Add("CONVERT(VARCHAR(10), ##Input_Date, 120)", "VIP录入日期");
            retOutputData.Add("CONVERT(VARCHAR(10), ##BegainDate, 120)", "VIP发卡日期");
            retOutputData.Add("CONVERT(VARCHAR(10), ##BirthDate, 120)", "VIP出生日期");
            // The discount comes from passing vipGrade to dbo.[GetVipDiscountByGrade], not from a
            // stored column.
            retOutputData.Add("dbo.[GetVipDiscountByGrade](##vipGrade)", "VIP折扣");
            retOutputData.Add("Email", "VIP_Email");
            retOutputData.Add("CONVERT(VARCHAR(10), ##ExpireDate, 120)", "VIP失效日期");
            retOutputData.Add("vipGrade", "VIP等级");
            retOutputData.Add("Height", "VIP身高");
            retOutputData.Add("Weight", "VIP体重");
            retOutputData.Add("Sex", "VIP性别");
            retOutputData.Add("Nationality", "VIP国籍");
            retOutputData.Add("Hobby", "VIP爱好");
            // Holding ReportCustomerVipMobileDesensitization selects the masked branch. Users
            // without it get the raw phone columns.
            if (!Right.IsHaveRight(UserNo, "ReportCustomerVipMobileDesensitization"))
            {
                retOutputData.Add("Tel", "VIP电话");
                retOutputData.Add("MobileTel2", "VIP电话2");
                retOutputData.Add("MobileTel", "VIP手机");
                retOutputData.Add("MobileTel3", "VIP手机2");
            }
            else
            {
                // Masks only values that are eleven characters long and numeric: 12345678901 shows
                // as 123****8901, while shorter, longer or non-numeric values pass through. The
                // keys here are CASE expressions, so a customization row naming Tel matches only
                // in the unmasked branch.
                retOutputData.Add("CASE WHEN LEN(##Tel) = 11 AND ISNUMERIC(##Tel) = 1 THEN LEFT(##Tel,3)+ '****' + RIGHT(##Tel,4) ELSE ##Tel END", "VIP电话");
                retOutputData.Add("CASE WHEN LEN(##MobileTel2) = 11 AND ISNUMERIC(##MobileTel2) = 1 THEN LEFT(##MobileTel2,3)+ '****' + RIGHT(##MobileTel2,4) ELSE ##MobileTel2 END", "VIP电话2");
                retOutputData.Add("CASE WHEN LEN(##MobileTel) = 11 AND ISNUMERIC(##MobileTel) = 1 THEN LEFT(##MobileTel,3)+ '****' + RIGHT(##MobileTel,4) ELSE ##MobileTel END", "VIP手机"); 
                retOutputData.Add("CASE WHEN LEN(##MobileTel3) = 11 AND ISNUMERIC(##MobileTel3) = 1 THEN LEFT(##MobileTel3,3)+ '****' + RIGHT(##MobileTel3,4) ELSE ##MobileTel3 END", "VIP手机2");
            }
            retOutputData.Add("PayCardUser", "VIP发卡人");
            retOutputData.Add("JBUser", "VIP经办人");
            retOutputData.Add("RGUser", "VIP认跟人");
            // DATEDIFF with YY counts calendar-year boundaries crossed, so someone born late in
            // one year already shows age 1 early in the next.
            retOutputData.Add("DATEDIFF(YY, ##BirthDate, GETDATE())", "VIP年龄");
            retOutputData.Add("IDCard", "VIP身份证");
            retOutputData.Add("Work", "VIP职业");
            retOutputData.Add("Earning", "VIP收入水平");
            retOutputData.Add("FrockSize", "VIP上衣尺寸");
            retOutputData.Add("DownSize", "VIP下衣尺寸");
            retOutputData.Add("WaistLine", "VIP腰围");
            retOutputData.Add("LeiBie", "VIP类别");
            retOutputData.Add("ShoeSize", "VIP鞋码");
            retOutputData.Add("Information", "VIP资料");
            retOutputData.Add("FavoriteBrand", "VIP喜欢品牌");
            retOutputData.Add("QQ", "VIPQQ");
            retOutputData.Add("WeiBo", "VIP微博");
            retOutputData.Add("MSN", "VIPMSN");
            retOutputData.Add("WangWang", "VIP旺旺");
            retOutputData.Add("PostalCode", "VIP邮政编码");
            retOutputData.Add("Province", "VIP省");
            retOutputData.Add("City", "VIP市");
            retOutputData.Add("District", "VIP县(区)");
            retOutputData.Add("Status", "VIP状态");
            // Input_Date appears raw here and inside the CONVERT expression above. The keys
            // differ, so both items coexist with separate captions.
            retOutputData.Add("Input_Date", "VIP输入日期");
            retOutputData.Add("BusinessManID", "VIP营业员编号");
            // Each of the three salesperson IDs is listed raw and also passed to
            // dbo.GetBuisnessManNameByID. The maintaining salesperson also gets three channel
            // lookups.
            retOutputData.Add("dbo.GetBuisnessManNameByID(##BusinessManID)", "VIP营业员姓名");
            retOutputData.Add("DevBuisnessManID", "VIP拓展营业员编号");
            retOutputData.Add("dbo.GetBuisnessManNameByID(##DevBuisnessManID)", "VIP拓展营业员姓名");
            retOutputData.Add("MaiBuisnessManID", "VIP维护营业员编号");
            retOutputData.Add("dbo.GetBuisnessManNameByID(##MaiBuisnessManID)", "VIP维护营业员姓名");
            retOutputData.Add("dbo.GetBuisnessManCustomerIDByID(##MaiBuisnessManID)", "VIP维护营业员归属渠道编号");
            retOutputData.Add("dbo.GetBuisnessManAbbrevByID(##MaiBuisnessManID)", "VIP维护营业员归属渠道简称");
            retOutputData.Add("dbo.GetBuisnessManCustomerNaByID(##MaiBuisnessManID)", "VIP维护营业员归属渠道名称");
            retOutputData.Add("RecomCardNo", "VIP推荐人编号");
            retOutputData.Add("dbo.GetVIPNameByID(##RecomCardNo)", "VIP推荐人姓名");
            retOutputData.Add("Remark", "VIP备注");
            retOutputData.Add("EngName", "VIP英文名");
            retOutputData.Add("Spouse", "VIP伴侣");
            retOutputData.Add("UseStatus", "VIP使用状态");
            //用于老数据版本时不显示自定义
            if (version.Equals(VersionEnum.V31))
            {
                //自定义输出
                retOutputData.Add("Definition1", "VIP自定义1");
                // Together with Definition1 just above, twenty fixed VIP definitions are listed,
                // only on V31.
                retOutputData.Add("Definition2", "VIP自定义2");
                retOutputData.Add("Definition3", "VIP自定义3");
                retOutputData.Add("Definition4", "VIP自定义4");
                retOutputData.Add("Definition5", "VIP自定义5");
                retOutputData.Add("Definition6", "VIP自定义6");
                retOutputData.Add("Definition7", "VIP自定义7");
                retOutputData.Add("Definition8", "VIP自定义8");
                retOutputData.Add("Definition9", "VIP自定义9");
                retOutputData.Add("Definition10", "VIP自定义10");
                retOutputData.Add("Definition11", "VIP自定义11");
                retOutputData.Add("Definition12", "VIP自定义12");
                retOutputData.Add("Definition13", "VIP自定义13");
                retOutputData.Add("Definition14", "VIP自定义14");
                retOutputData.Add("Definition15", "VIP自定义15");
                retOutputData.Add("Definition16", "VIP自定义16");
                retOutputData.Add("Definition17", "VIP自定义17");
                retOutputData.Add("Definition18", "VIP自定义18");
                retOutputData.Add("Definition19", "VIP自定义19");
                retOutputData.Add("Definition20", "VIP自定义20");
            }

            // VIP customization uses module CustomerVip, whose module prefix is VIP.
            UpdateOutputItemCaption(retOutputData, captionPrefix);

            //自定义输出处理
            CustomizeOutputItem("CustomerVip", captionPrefix, ref retOutputData);

            return retOutputData;
        }

        /// <summary>
        /// 营业员字段自动替换算法
        /// </summary>
        //输出项map，String 显示内容与数据库列名的对应
        public Dictionary<string, string> GetBusinessManOutputItem(bool isContainsParentNode = true)
        {
            // With a parent node, the salesperson map starts with $BusinessMan$ and caption [营业员].
            if (isContainsParentNode)
                return GetBusinessManOutputItem("$BusinessMan$", "[营业员]", "");
            else
                return GetBusinessManOutputItem("", "", "");
        }

        /// <summary>
        /// No right checks here; only the definition columns depend on the version.
        /// </summary>
        public Dictionary<string, string> GetBusinessManOutputItem(string parentKey, string parentCaption, string captionPrefix)
        {
            parentKey = ConvertParentKey(parentKey);
            Dictionary<string, string> retOutputData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //输出项map，String 显示内容与数据库列名的对应
            if (!string.IsNullOrEmpty(parentKey))
            {
                retOutputData.Add(parentKey, parentCaption);
            }
            retOutputData.Add("EnglishName", "营业员英文名");
            retOutputData.Add("Sex", "营业员性别");
            retOutputData.Add("WorkDate", "营业员入职日期");
            retOutputData.Add("BirthDate", "营业员生日");
            retOutputData.Add("CustomerID", "营业员所属渠道");
            retOutputData.Add("dbo.GetCustomerByID(##CustomerID, 'Abbrev')", "营业员所属渠道简称");
            retOutputData.Add("NativePlace", "营业员籍贯");
            retOutputData.Add("People", "营业员民族");
            // NULL and 0 both map to 未婚; any other value maps to 已婚.
            retOutputData.Add("CASE WHEN ISNULL(##Marriage, 0) = 0 THEN '未婚' ELSE '已婚' END", "营业员婚姻状况");
            retOutputData.Add("IDCard", "营业员身份证号");
            retOutputData.Add("Learning", "营业员学历");
            retOutputData.Add("Speciality", "营业员专业");
            retOutputData.Add("Accomplished", "营业员专长");
            retOutputData.Add("Tel1", "营业员电话一");
            retOutputData.Add("Tel2", "营业员电话二");
            retOutputData.Add("Address", "营业员地址");
            retOutputData.Add("Department", "营业员部门");
            retOutputData.Add("Type", "营业员类型");
            retOutputData.Add("Status", "营业员状态");
            // The CAST keeps at most the first 255 characters of Remark.
            retOutputData.Add("CAST(##Remark AS VARCHAR(255))", "营业员备注");

            //用于老数据版本时不显示自定义
            if (version.Equals(VersionEnum.V31))
            {
                //自定义输出
                retOutputData.Add("Definition1", "营业员自定义1");
                // Together with Definition1 just above, twenty fixed salesperson definitions are
                // listed, only on V31.
                retOutputData.Add("Definition2", "营业员自定义2");
                retOutputData.Add("Definition3", "营业员自定义3");
                retOutputData.Add("Definition4", "营业员自定义4");
                retOutputData.Add("Definition5", "营业员自定义5");
                retOutputData.Add("Definition6", "营业员自定义6");
                retOutputData.Add("Definition7", "营业员自定义7");
                retOutputData.Add("Definition8", "营业员自定义8");
                retOutputData.Add("Definition9", "营业员自定义9");
                retOutputData.Add("Definition10", "营业员自定义10");
                retOutputData.Add("Definition11", "营业员自定义11");
                retOutputData.Add("Definition12", "营业员自定义12");
                retOutputData.Add("Definition13", "营业员自定义13");
                retOutputData.Add("Definition14", "营业员自定义14");
                retOutputData.Add("Definition15", "营业员自定义15");
                retOutputData.Add("Definition16", "营业员自定义16");
                retOutputData.Add("Definition17", "营业员自定义17");
                retOutputData.Add("Definition18", "营业员自定义18");
                retOutputData.Add("Definition19", "营业员自定义19");
                retOutputData.Add("Definition20", "营业员自定义20");
            }

            // Customization for this map uses module BusinessMan, whose module prefix is 营业员.
            UpdateOutputItemCaption(retOutputData, captionPrefix);

            //自定义输出处理
            CustomizeOutputItem("BusinessMan", captionPrefix, ref retOutputData);

            return retOutputData;
        }

        /// <summary>
        /// 零售订单字段自动替换算法
        /// </summary>
        //输出项map，String 显示内容与数据库列名的对应
        public Dictionary<string, string> GetRetailOrderOutputItem(bool isContainsParentNode = true)
        {
            // With a parent node, the retail-order map starts with $RetailOrder$ and caption
            // [零售订单].
            if (isContainsParentNode)
                return GetRetailOrderOutputItem("$RetailOrder$", "[零售订单]", "");
            else
                return GetRetailOrderOutputItem("", "", "");
        }

        /// <summary>
        /// Fixed items only, with no right or version checks.
        /// </summary>
        public Dictionary<string, string> GetRetailOrderOutputItem(string parentKey, string parentCaption, string captionPrefix)
        {
            parentKey = ConvertParentKey(parentKey);
            Dictionary<string, string> retOutputData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            //输出项map，String 显示内容与数据库列名的对应
            if (!string.IsNullOrEmpty(parentKey))
            {
                retOutputData.Add(parentKey, parentCaption);
            }
            retOutputData.Add("RetailOrderID", "零售订单号");
            // The online order number comes from passing RetailOrderID to
            // [dbo].[GetEOrderIDByRetailOrderID].
            retOutputData.Add("[dbo].[GetEOrderIDByRetailOrderID](##RetailOrderID)", "线上订单号");
            retOutputData.Add("SellerNo", "卖家昵称");
            retOutputData.Add("ExpressNo", "快递单号");
            retOutputData.Add("LogisticsID", "快递公司编号");
            retOutputData.Add("LogisticsName", "快递公司简称");
            retOutputData.Add("ReceiverName", "收货人");
            retOutputData.Add("ReceiverPhone", "收货人手机");
            retOutputData.Add("ReceiverState", "收货人省份");
            retOutputData.Add("ReceiverCity", "收货人城市");
            retOutputData.Add("ReceiverDistrict", "收货人区镇");
            retOutputData.Add("ReceiverAddress", "收货人地址");
            // Style 120 yields 19 characters, so CHAR(20) pads PayTime with one trailing space.
            retOutputData.Add("CONVERT(CHAR(20), ##PayTime, 120)", "零售订单付款时间");
            // Customization follows with module KS2_RetailOrder, which has no module prefix in
            // CustomizeOutputItem.
            UpdateOutputItemCaption(retOutputData, captionPrefix);

            //自定义输出处理
            CustomizeOutputItem("KS2_RetailOrder", captionPrefix, ref retOutputData);

            return retOutputData;
        }
        /// <summary>
        /// 通过名字得到父键的编号
        /// </summary>
        public static string ConvertParentKey(string parentKey)
        {
            // Null, empty and whitespace-only keys become empty, which every builder treats as no
            // parent node.
            if (string.IsNullOrWhiteSpace(parentKey))
                return "";
            else
            {
                // Only the first character is checked. Goods becomes $Goods$ and $Goods$ stays as
                // it is. $Goods is also kept, and because it does not end in $,
                // UpdateOutputItemCaption then prefixes its caption.
                if (Strings.Left(parentKey, 1) != "$")
                    parentKey = string.Format("${0}$", parentKey);
                return parentKey;
            }
        }
        /// <summary>
        /// 更新输出项名称前缀
        /// </summary>
        public static void UpdateOutputItemCaption(Dictionary<string, string> outputData, string captionPrefix)
        {
            // Keys are copied into a list first, so captions can be reassigned inside the loop
            // without iterating the live key collection.
            List<string> keys = new List<string>(outputData.Keys);

            foreach (string outputKey in keys)
            {
                // A key that starts and ends with $ is a parent node and keeps its caption;
                // anything else gets the prefix. An empty or null prefix leaves captions
                // unchanged, since string concatenation treats null as empty.
                if (Strings.Left(outputKey, 1) == "$" && Strings.Right(outputKey, 1) == "$")
                {
                    //父节点项,不修改
                }
                else
                    //更改Caption
                    outputData[outputKey] = captionPrefix + outputData[outputKey];
            }
        }
        /// <summary>
        /// 自定义输出项名称和输出,并应用于UI报表中
        /// </summary>
        private void CustomizeOutputItem(string moduleType, string captionPrefix, ref Dictionary<string, string> outputData)
        {
            // Null only when SelectAll returned null. The built-in map is then returned unchanged.
            if (OutputItemCustomize == null)
                return;

            DataRow[] customizeOutputs = null;
            // Stays 0 for modules other than Goods and Customer, which leaves the row filter
            // without a definition limit.
            int DefinitionCount = 0;
            // DataTable.Select filter on the cached table. moduleType is one of the constant names
            // the builders pass.
            string filter = string.Format("ModuleType = '{0}' ", moduleType);
            // The Goods and Customer counts come from the same per-user lookups the builders use
            // for their Definition loops.
            if (moduleType.Equals("Goods", StringComparison.InvariantCultureIgnoreCase))
                DefinitionCount = ConvertService.ConvertToInt(Commons.getGoodsDefinitionCount(UserNo));
            else if (moduleType.Equals("Customer", StringComparison.InvariantCultureIgnoreCase))
                DefinitionCount = ConvertService.ConvertToInt(Commons.getCustomerDefinitionCount(UserNo));
            // For a positive count, Definition rows are compared on the text after the
            // ten-character prefix Definition: Definition12 gives 12, which is compared with the
            // count. Rows whose FieldName does not start with Definition pass untouched.
            if (DefinitionCount > 0)
                //过滤掉超过自定义项数量的行
                filter += string.Format(" AND ( (FieldName LIKE 'Definition%' AND SUBSTRING(FieldName, Len('Definition') + 1, LEN(FieldName)) <= {0}) OR FieldName NOT LIKE 'Definition%' )", DefinitionCount);

            //输出项目自定义
            customizeOutputs = OutputItemCustomize.Select(filter);

            //计算输出对象替换字符串
            string CustomizePrefix = string.Empty;
            // The module prefix is joined to captionPrefix below. Goods, Company and
            // KS2_RetailOrder get no module prefix.
            if (moduleType.ToUpper().Equals("Goods".ToUpper()))
                CustomizePrefix = string.Empty;
            else if (moduleType.ToUpper().Equals("Customer".ToUpper()))
                CustomizePrefix = "渠道";
            else if (moduleType.ToUpper().Equals("Supply".ToUpper()))
                CustomizePrefix = "供应商";
            else if (moduleType.ToUpper().Equals("BusinessMan".ToUpper()))
                CustomizePrefix = "营业员";
            else if (moduleType.ToUpper().Equals("Warehouse".ToUpper()))
                CustomizePrefix = "仓库";
            else if (moduleType.ToUpper().Equals("CustomerVip".ToUpper()))
                CustomizePrefix = "VIP";

            // For the VIP recharge map this gives 充值抵减VIP, matching the form of the captions
            // UpdateOutputItemCaption produced.
            CustomizePrefix = captionPrefix + CustomizePrefix;
            // Rows are applied in Select order, and each row sees the changes made by earlier
            // rows. A later row can therefore rename or remove an item an earlier row added, or
            // insert before it.
            foreach (DataRow row in customizeOutputs)
            {
                // FieldName is trimmed and must equal a map key, ignoring case, such as
                // Definition3 or a full expression key.
                string FieldName = ConvertService.ConvertToString(row["FieldName"]).Trim();
                // DBNull.ToString returns an empty string, so a null BeforeFieldName means append.
                string BeforeFieldName = row["BeforeFieldName"].ToString();
                // The caption is trimmed and passed through GenericCommon.ConvertSBCCaseToDBCCase
                // before any prefix is added.
                string Caption = GenericCommon.ConvertSBCCaseToDBCCase(ConvertService.ConvertToString(row["Caption"]).Trim());
                // With a non-empty prefix, the caption is never empty after this block, so such
                // rows always add or rename. Without a prefix, an empty caption stays empty.
                if (CustomizePrefix.Length > 0)
                {
                    // A given caption is used when its prefixed form is not already some item's
                    // caption; otherwise, or when none is given, a name is built from FieldName.
                    // For Supply, row Definition3 with caption 颜色 gives 供应商颜色, and with an empty
                    // caption gives 供应商自定义3. A Warehouse row Custom7 gives 仓库自定义7.
                    if (Caption.Length > 0 && !outputData.ContainsValue(CustomizePrefix + Caption))
                        //已经指定了名字同时，且名字与系统内置的不一样，用名字
                        Caption = CustomizePrefix + Caption;
                    else
                        Caption = CustomizePrefix + FieldName.Replace("Definition", "自定义").Replace("Custom", "自定义");
                }

                // DBNull yields an empty string, which means the row sets no right requirement.
                string RightID = row["RightID"].ToString();
                // The removal flag wins over everything else, and Remove on an absent key does
                // nothing. Next, a non-empty RightID the user lacks with the Audit action also
                // removes the item. An existing field that survives both checks is renamed in
                // place when its caption is non-empty.
                if (ConvertService.ConvertToBool(row["IsRemove"]))
                {
                    //移除字段输出
                    outputData.Remove(FieldName);
                }
                else if (!string.IsNullOrEmpty(RightID) && !Right.IsHaveRight(UserNo, RightID, Right.RightAction.Audit))
                {
                    //有权限设置时,且没有权限
                    outputData.Remove(FieldName);
                }
                else if (!outputData.ContainsKey(FieldName))
                {
                    // A missing field is added only when it has a caption. It is appended when
                    // BeforeFieldName is empty or not in the map; otherwise OutputDataInsert
                    // places it just before that key and replaces outputData.
                    if (!string.IsNullOrEmpty(Caption))
                    {
                        //不存在的,追加
                        if (string.IsNullOrEmpty(BeforeFieldName) || !outputData.ContainsKey(BeforeFieldName))
                            outputData.Add(FieldName, Caption);
                        else
                            //插入
                            OutputDataInsert(ref outputData, FieldName, Caption, BeforeFieldName);
                    }
                }
                else
                {
                    //存在输出项,用于更改输出项名称
                    if (!string.IsNullOrEmpty(Caption))
                        outputData[FieldName] = Caption;
                }
            }
        }

        /// <summary>
        /// 在指定字段前面插入自定义输出字段
        /// </summary>
        /// <param name="outputData">输出集合</param>
        /// <param name="fieldName">字段名称</param>
        /// <param name="caption">标题</param>
        /// <param name="beforeFieldName">在哪一个字段名称前</param>
        private void OutputDataInsert(ref Dictionary<string, string> outputData, string fieldName, string caption, string beforeFieldName)
        {
            // The new map keeps the case-insensitive comparer. Without it, later lookups in
            // CustomizeOutputItem and the builders would become case-sensitive.
            Dictionary<string, string> newItemData = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            // Keys are copied into an array in the current enumeration order, and the rebuilt map
            // is filled in that order.
            string[] Keys = new string[outputData.Count];
            outputData.Keys.CopyTo(Keys, 0);

            // For keys A, B, C and beforeFieldName B, the result is A, fieldName, B, C. The caller
            // has checked that fieldName is absent and beforeFieldName present, so exactly one
            // insertion happens and no Add meets a duplicate.
            for (int i = 0; i < Keys.Length; i++)
            {
                //这个过程生成新串,在遇到指定项前添加
                if (string.Equals(Keys[i], beforeFieldName, StringComparison.OrdinalIgnoreCase))
                    newItemData.Add(fieldName, caption);

                // Every existing entry is copied after any insertion. The new dictionary then
                // reaches the caller through the ref parameter.
                newItemData.Add(Keys[i], outputData[Keys[i]]);
            }

            //切换数据
            outputData = newItemData;
        }
        /// <summary>
        /// 添加常用的吊牌价、吊牌额计算表达式
        /// </summary>
        public void AddDpPrice(BaseOutputItemSelectProperties output, string quantityFieldName, string unitPriceAlias = "GS")
        {
            // Each tag-price helper returns without adding anything when the user lacks
            // BrowseDpPrice.
            if (!Right.IsHaveRight(UserNo, "BrowseDpPrice"))
                return;

            // Price items pass true and the SUM-based amount items pass false as the last argument
            // of AddOutputItem, here and in the helpers below.
            output.AddOutputItem("DpPrice", "吊牌价", string.Format("{0}.UnitPrice", unitPriceAlias), true);
            // With quantityFieldName A.Quantity and the default alias, the amount is
            // SUM(A.Quantity * GS.UnitPrice). The alias must name a table in the report query that
            // has UnitPrice.
            output.AddOutputItem("DpAmount", "吊牌额", string.Format("SUM({0} * {1}.UnitPrice)", quantityFieldName, unitPriceAlias), false);
        }

        /// <summary>
        /// 添加常用的吊牌价、吊牌额计算表达式(服务器表达式)
        /// </summary>
        public void AddDpPriceByExpression(BaseOutputItemSelectProperties output, string unitPriceAlias = "GS")
        {
            // Same gate and price item as AddDpPrice, but the amount expression comes from
            // ReportBase.GetExpressString keyed DpAmount, so no quantity field is needed.
            if (!Right.IsHaveRight(UserNo, "BrowseDpPrice"))
                return;

            output.AddOutputItem("DpPrice", "吊牌价", string.Format("{0}.UnitPrice", unitPriceAlias), true);
            output.AddOutputItem("DpAmount", "吊牌额", ReportBase.GetExpressString("DpAmount", ""), false);
        }

        /// <summary>
        /// 添加渠道吊牌价及渠道吊牌额
        /// </summary>
        public void AddDpPriceRetail(BaseOutputItemSelectProperties output, string quantityFieldName, string unitPriceAlias = "GDP")
        {
            // The retail variant reads DpPriceByRetail through alias GDP, under the keys
            // CustomerDpPrice and CustomerDpAmount.
            if (!Right.IsHaveRight(UserNo, "BrowseDpPrice"))
                return;

            output.AddOutputItem("CustomerDpPrice", "渠道吊牌价", string.Format("{0}.DpPriceByRetail", unitPriceAlias), true);
            // With quantity B.Qty, the amount is SUM(B.Qty * GDP.DpPriceByRetail).
            output.AddOutputItem("CustomerDpAmount", "渠道吊牌额", string.Format("SUM({0} * {1}.DpPriceByRetail)", quantityFieldName, unitPriceAlias), false);
        }

        /// <summary>
        /// 添加渠道吊牌价及渠道吊牌额(服务器表达式)
        /// </summary>
        public void AddDpPriceRetailByExpression(BaseOutputItemSelectProperties output, string unitPriceAlias = "GDP")
        {
            if (!Right.IsHaveRight(UserNo, "BrowseDpPrice"))
                return;

            output.AddOutputItem("CustomerDpPrice", "渠道吊牌价", string.Format("{0}.DpPriceByRetail", unitPriceAlias), true);
            // The amount expression is fetched by the key CustomerDpAmount.
            output.AddOutputItem("CustomerDpAmount", "渠道吊牌额", ReportBase.GetExpressString("CustomerDpAmount", ""), false);
        }


        /// <summary>
        /// 添加批发吊牌价及批发吊牌额
        /// </summary>
        public void AddDpPriceBatch(BaseOutputItemSelectProperties output, string quantityFieldName, string unitPriceAlias = "GDP")
        {
            // The batch variant uses the same item keys and captions as AddDpPriceRetail; only the
            // price column differs, DpPriceByBatch.
            if (!Right.IsHaveRight(UserNo, "BrowseDpPrice"))
                return;

            output.AddOutputItem("CustomerDpPrice", "渠道吊牌价", string.Format("{0}.DpPriceByBatch", unitPriceAlias), true);
            output.AddOutputItem("CustomerDpAmount", "渠道吊牌额", string.Format("SUM({0} * {1}.DpPriceByBatch)", quantityFieldName, unitPriceAlias), false);
        }

        /// <summary>
        /// 添加批发吊牌价及批发吊牌额(服务器表达式)
        /// </summary>
        public void AddDpPriceBatchByExpression(BaseOutputItemSelectProperties output, string unitPriceAlias = "GDP")
        {
            if (!Right.IsHaveRight(UserNo, "BrowseDpPrice"))
                return;

            output.AddOutputItem("CustomerDpPrice", "渠道吊牌价", string.Format("{0}.DpPriceByBatch", unitPriceAlias), true);
            // The amount uses the DpAmount expression key, the same one AddDpPriceByExpression
            // uses, while the price column is DpPriceByBatch.
            output.AddOutputItem("CustomerDpAmount", "渠道吊牌额", ReportBase.GetExpressString("DpAmount", ""), false);
        }


        /// <summary>
        /// 添加常用的计划成本价、计划成本额计算表达式
        /// </summary>
        public void AddPlanCostPrice(BaseOutputItemSelectProperties output, string quantityFieldName, string vPlanCostAlias = "VP")
        {
            // Plan cost items need BrowseCostPrice. Three price and amount pairs are added, all
            // read through the alias vPlanCostAlias.
            if (!Right.IsHaveRight(UserNo, "BrowseCostPrice"))
                return;

            // Every caption here starts with the same 计划成本 text, followed by # and the item name.
            output.AddOutputItem("PlanPrice", "计划成本#计划成本价", string.Format("{0}.CostPrice", vPlanCostAlias), true);
            output.AddOutputItem("PlanAmount", "计划成本#计划成本金额", string.Format("SUM({0} * {1}.CostPrice)", quantityFieldName, vPlanCostAlias), false);

            // Same pattern for material cost: the price reads MaterialPrice, and the amount
            // multiplies the quantity by it inside SUM.
            output.AddOutputItem("MaterialPrice", "计划成本#物料成本价", string.Format("{0}.MaterialPrice", vPlanCostAlias), true);
            output.AddOutputItem("MaterialAmount", "计划成本#物料成本金额", string.Format("SUM({0} * {1}.MaterialPrice)", quantityFieldName, vPlanCostAlias), false);
            
            // Same pattern for machining cost, using MachiningPrice.
            output.AddOutputItem("MachiningPrice", "计划成本#加工成本价", string.Format("{0}.MachiningPrice", vPlanCostAlias), true);
            output.AddOutputItem("MachiningAmount", "计划成本#加工成本金额", string.Format("SUM({0} * {1}.MachiningPrice)", quantityFieldName, vPlanCostAlias), false);
        
        }

        /// <summary>
        /// 添加常用的计划成本价、计划成本额计算表达式(服务器表达式)
        /// </summary>
        public void AddPlanCostPriceByExpression(BaseOutputItemSelectProperties output, string vPlanCostAlias = "VP")
        {
            // In the server-expression form, amounts come from GetExpressString keyed PlanAmount,
            // MaterialAmount and MachiningAmount; the price items are the same as in
            // AddPlanCostPrice.
            if (!Right.IsHaveRight(UserNo, "BrowseCostPrice"))
                return;

            output.AddOutputItem("PlanPrice", "计划成本#计划成本价", string.Format("{0}.CostPrice", vPlanCostAlias), true);
            output.AddOutputItem("PlanAmount", "计划成本#计划成本金额", ReportBase.GetExpressString("PlanAmount", ""), false);

            output.AddOutputItem("MaterialPrice", "计划成本#物料成本价", string.Format("{0}.MaterialPrice", vPlanCostAlias), true);
            output.AddOutputItem("MaterialAmount", "计划成本#物料成本金额", ReportBase.GetExpressString("MaterialAmount", ""), false);

            output.AddOutputItem("MachiningPrice", "计划成本#加工成本价", string.Format("{0}.MachiningPrice", vPlanCostAlias), true);
            output.AddOutputItem("MachiningAmount", "计划成本#加工成本金额", ReportBase.GetExpressString("MachiningAmount", ""), false);
        }

        /// <summary>
        /// 添加常用的实际成本价、实际成本额计算表达式
        /// </summary>
        public void AddCostPrice(BaseOutputItemSelectProperties output, string quantityFieldName, string costAlias = "COST")
        {
            // Actual cost is gated by BrowseFactCostPrice, a different right from the plan cost
            // helpers.
            if (!Right.IsHaveRight(UserNo, "BrowseFactCostPrice"))
                return;

            // With quantity A.Quantity, the amount is SUM(A.Quantity * COST.CostPrice).
            output.AddOutputItem("CostPrice", "实际成本#成本价", string.Format("{0}.CostPrice", costAlias), true);
            output.AddOutputItem("CostAmount", "实际成本#成本金额", string.Format("SUM({0} * {1}.CostPrice)", quantityFieldName, costAlias), false);
        }

        /// <summary>
        /// 添加常用的实际成本价、实际成本额计算表达式(服务器表达式)
        /// </summary>
        public void AddCostPriceByExpression(BaseOutputItemSelectProperties output, string costAlias = "COST")
        {
            if (!Right.IsHaveRight(UserNo, "BrowseFactCostPrice"))
                return;

            output.AddOutputItem("CostPrice", "实际成本#成本价", string.Format("{0}.CostPrice", costAlias), true);
            // The amount expression is fetched by the key CostAmount.
            output.AddOutputItem("CostAmount", "实际成本#成本金额", ReportBase.GetExpressString("CostAmount", ""), false);
        }
        /// <summary>
        /// 添加单据制单、审核和记账三阶段用户输出项
        /// </summary>
        public void AddBillUser(BaseOutputItemSelectProperties output, string dataAlias = "A", string operatorAlias = "RO", string postUserAlias = "RP", string jiZhangAlias = "RJ")
        {
            // Adds input, post and bookkeeping items in that order; each helper can also be called
            // alone. The default aliases A, RO, RP and RJ must match tables in the report query.
            AddInputUser(output, dataAlias, operatorAlias);
            AddPostUser(output, dataAlias, postUserAlias);
            AddJiZhangUser(output, dataAlias, jiZhangAlias);
        }

        public void AddInputUser(BaseOutputItemSelectProperties output, string dataAlias = "A", string operatorAlias = "RO")
        {
            // V30 cuts Input_Date to yyyy-mm-dd with VARCHAR(10). V31 keeps yyyy-mm-dd hh:mi:ss,
            // which fits in VARCHAR(20).
            if (version == VersionEnum.V30)
                output.AddOutputItem("Input_Date", "录入日期", string.Format("CONVERT(VARCHAR(10), {0}.Input_Date, 120)", dataAlias), true);
            else
                output.AddOutputItem("Input_Date", "录入日期", string.Format("CONVERT(VARCHAR(20), {0}.Input_Date, 120)", dataAlias), true);
            // The operator number comes from dataAlias.Operator and the name from UserName through
            // operatorAlias.
            output.AddOutputItem("UserNo", "制单人", string.Format("{0}.Operator", dataAlias), true);
            output.AddOutputItem("UserName", "制单人名称", string.Format("{0}.UserName", operatorAlias), true);
        }

        public void AddPostUser(BaseOutputItemSelectProperties output, string dataAlias = "A", string postUserAlias = "RP")
        {
            // The posted flag comes from the data table. The posted date uses the same V30 and V31
            // widths as the input date.
            output.AddOutputItem("Posted", "审核", string.Format("{0}.Posted", dataAlias), true);

            if (version == VersionEnum.V30)
                output.AddOutputItem("PostedDate", "审核日期", string.Format("CONVERT(VARCHAR(10), {0}.PostedDate, 120)", dataAlias), true);
            else
                output.AddOutputItem("PostedDate", "审核日期", string.Format("CONVERT(VARCHAR(20), {0}.PostedDate, 120)", dataAlias), true);
            // The post user's name reads UserName through postUserAlias, an alias separate from
            // the operator's.
            output.AddOutputItem("PostUserNo", "审核人", string.Format("{0}.PostUser", dataAlias), true);
            output.AddOutputItem("PostUserName", "审核人名称", string.Format("{0}.UserName", postUserAlias), true);
        }

        public void AddJiZhangUser(BaseOutputItemSelectProperties output, string dataAlias = "A", string jiZhangAlias = "RJ")
        {
            // Bookkeeping items mirror the post items, with JiZhangOperator as the user column and
            // jiZhangAlias for the name.
            output.AddOutputItem("JiZhang", "记账", string.Format("{0}.JiZhang", dataAlias), true);

            if (version == VersionEnum.V30)
                output.AddOutputItem("JiZhangDate", "记账日期", string.Format("CONVERT(VARCHAR(10), {0}.JiZhangDate, 120)", dataAlias), true);
            else
                output.AddOutputItem("JiZhangDate", "记账日期", string.Format("CONVERT(VARCHAR(20), {0}.JiZhangDate, 120)", dataAlias), true);
            output.AddOutputItem("JiZhangUserNo", "记账人", string.Format("{0}.JiZhangOperator", dataAlias), true);
            output.AddOutputItem("JiZhangUserName", "记账人名称", string.Format("{0}.UserName", jiZhangAlias), true);
        }
        /// <summary>
        /// 导出时,不再需要导出数值的项目,如表格中的折扣,金额,货号税率 
        /// </summary>
        public static List<string> GetExcludeSummaryField()
        {
            // A new list is built on every call, so callers may modify it freely. Every entry
            // starts with an asterisk.
            List<string> excludeField = new List<string> { "*折扣", "*货品税率", "*价", "*比" };
            return excludeField;
        }
        /// <summary>
        /// 导出时,对特定表不导出的数据,如渠道的折扣,交换率等不导出,货品的价格不导出
        /// </summary>
        public static List<string> GetExcludeSummaryField(OutputItemTypeEnum outputItemType)
        {
            // Entries are exact captions as the builders produce them, so a caption prefix or a
            // customized caption will not equal them.
            List<string> excludeField = new List<string>();
            switch (outputItemType)
            {
                // These captions match the discount, exchange, settlement-price and mall-point
                // items of the customer builder.
                case OutputItemTypeEnum.Customer:
                    excludeField.Add("渠道交换率");
                    excludeField.Add("渠道期货折扣");
                    excludeField.Add("渠道补货折扣");
                    excludeField.Add("渠道铺货折扣");
                    excludeField.Add("渠道买断折扣");
                    excludeField.Add("渠道期货交换率");
                    excludeField.Add("渠道期货交换周期");
                    excludeField.Add("渠道补货交换率");
                    excludeField.Add("渠道补货交换周期");
                    excludeField.Add("渠道铺货交换率");
                    excludeField.Add("渠道铺货交换周期");
                    excludeField.Add("渠道结算标准价");
                    excludeField.Add("商场扣点");
                    break;
                // These captions match the tax-rate, purchase-price and tag-price items of the
                // goods builder.
                case OutputItemTypeEnum.Goods:
                    excludeField.Add("货品税率");
                    excludeField.Add("进货价");
                    excludeField.Add("吊牌价");
                    excludeField.Add("吊牌价1");
                    excludeField.Add("吊牌价2");
                    excludeField.Add("吊牌价3");
                    excludeField.Add("吊牌价4");
                    excludeField.Add("吊牌价5");
                    excludeField.Add("吊牌价6");
                    excludeField.Add("吊牌价7");
                    excludeField.Add("吊牌价8");
                    excludeField.Add("吊牌价9");
                    excludeField.Add("吊牌价10");
                    excludeField.Add("吊牌价11");
                    excludeField.Add("吊牌价12");
                    break;
                // Any value other than Customer or Goods returns an empty list.
                default:
                    break;
            }
            return excludeField;
        }
        /// <summary>
        /// 添加报表输出图片项
        /// </summary>
        public void AddPicture(BaseOutputItemSelectProperties output)
        {
            // No right check. The SQL always yields NULL typed as IMAGE, so the query itself
            // supplies no picture data for this column.
            output.AddOutputItem("Picture", "图片", "CAST(NULL AS IMAGE)", false);
        }
    }
}
