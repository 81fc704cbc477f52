/*
 * Business-layer entry points for goods size lookups. Methods that take a filter read Goods_No
 * from their JSON argument through JsonParams and hand it to the matching DAL.GoodsSize call,
 * returning the DAL result unchanged.
 */
using System.Data;
using System.Text;
using Torvoza.Json;
using Torvoza.Core;
using PluginManager;

namespace Torvoza.Report.Server.BLL
{
    public class GoodsSize
    {
        public static ResultDataSet GetSizeData(string json)
        {
            return DAL.GoodsSize.GetSizeData();
        }

        public static ResultDataSet GetSizeDataByGoods_No(string json)
        {
            JsonParams p = new JsonParams(json);
            string Goods_No = p.GetString("Goods_No");
            return DAL.GoodsSize.GetSizeDataByGoods_No(Goods_No);
        }


        public static ResultString GetSizeClassByGoods_No(string json)
        {
            JsonParams p = new JsonParams(json);
            string Goods_No = p.GetString("Goods_No");
            return DAL.GoodsSize.GetSizeClassByGoods_No(Goods_No);
        }
    }
}
