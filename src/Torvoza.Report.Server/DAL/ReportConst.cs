/*
 * Shared names and precision settings for report data. KEY_ constants name fields such as color,
 * size, barcode, quantity, entry, posting and JiZhang details, and prices and amounts. EXP_
 * constants are the same names wrapped in # marks, for example EXP_SIZE is #Size#. The int
 * constants set how many decimal places each kind of value keeps.
 */
using System.Data.Common;
using Microsoft.Practices.EnterpriseLibrary.Data;
using Torvoza.Common.Dal;
using Torvoza.Controls;
using Torvoza.Core;

namespace Torvoza.Report.Server
{
    public static class ReportConst
    {
        public const string KEY_COLOR = "Color";
        public const string KEY_COLORGROUP = "ColorGroup";
        public const string KEY_SIZE = "Size";
        /// <summary>
        /// Each EXP_ value is its KEY_ value with a # on each side; keep the two in step when
        /// renaming either.
        /// </summary>
        public const string EXP_SIZE = "#Size#";
        public const string KEY_PICTURE = "Picture";
        public const string KEY_BARCODE = "Barcode";
        public const string EXP_BARCODE = "#Barcode#";
        public const string KEY_BARCODEGB = "BarcodeGB";
        public const string EXP_BARCODEGB = "#BarcodeGB#";
        public const string KEY_INPUT_DATE = "Input_Date";
        public const string KEY_INPUT_USERNO = "UserNo";
        /// <summary>
        /// The entry user keys are plain UserNo and UserName, while the post and JiZhang groups add
        /// a prefix to tell them apart.
        /// </summary>
        public const string KEY_INPUT_USERNAME = "UserName";
        public const string KEY_POST_DATE = "PostedDate";
        public const string KEY_POST_USERNO = "PostUserNo";
        public const string KEY_POST_USERNAME = "PostUserName";
        public const string KEY_JIZHANG = "JiZhang";
        public const string KEY_JIZHANG_DATE = "JiZhangDate";
        public const string KEY_JIZHANG_USERNO = "JiZhangUserNo";
        public const string KEY_JIZHANG_USERNAME = "JiZhangUserName";

        public const string KEY_QUANTITY = "Quantity";
        public const string EXP_QUANTITY = "#Quantity#";

        public const string KEY_DPPRICE = "DpPrice";
        public const string KEY_DPAMOUNT = "DpAmount";
        // 客户折扣 价格 金额
        public const string KEY_CUSTOMERDPPRICE = "CustomerDpPrice";
        public const string KEY_CUSTOMERDPAMOUNT = "CustomerDpAmount";

        public const string KEY_COST_PRICE = "CostPrice";
        public const string KEY_COST_AMOUNT = "CostAmount";

        // 计划
        public const string KEY_PLAN_PRICE = "PlanPrice";
        public const string KEY_PLAN_AMOUNT = "PlanAmount";
        /// <summary>
        /// The material and machining keys have no Plan prefix in their values, unlike PlanPrice
        /// and PlanAmount.
        /// </summary>
        public const string KEY_PLAN_MATERIALPRICE = "MaterialPrice";
        public const string KEY_PLAN_MATERIALAMOUNT = "MaterialAmount";
        public const string KEY_PLAN_MACHININGPRICE = "MachiningPrice";
        public const string KEY_PLAN_MACHININGAMOUNT = "MachiningAmount";

        /// <summary>
        /// Discount keeps 3 places, and sale price and amount keep 2. For example, 12.34567 to 2
        /// places is 12.35 but to 4 places is 12.3457.
        /// </summary>
        public const int DECIMALPLACES_DISCOUNT = 3;
        public const int DECIMALPLACES_PRICE = 2;
        public const int DECIMALPLACES_AMOUNT = 2;
        /// <summary>
        /// Cost values keep 4 places and not-tax values 8, so they hold more precision than the
        /// sale price and amount above.
        /// </summary>
        public const int DECIMALPLACES_COSTPRICE = 4;
        public const int DECIMALPLACES_COSTAMOUNT = 4;        
        public const int DECIMALPLACES_NOTTAXPRICE = 8;
        public const int DECIMALPLACES_NOTTAXAMOUNT = 8;
    }    
}
