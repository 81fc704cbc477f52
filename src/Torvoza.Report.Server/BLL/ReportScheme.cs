/*
 * Static methods for report schemes. Each unpacks a JSON string into named values with JsonParams
 * and forwards them to the DAL.ReportScheme method of the same name. Query methods return the
 * DAL's ResultDataSet directly, while the methods that save, delete, rename or check wrap the DAL
 * return value in the Result of a new ResultObject. Scheme contents travel as a DataSet read from
 * the SchemeData key. The exception is the byte[] overload of SaveSchemeAndApplyAll, which
 * decompresses its payload with ZipService and returns nothing. No state is kept between calls.
 */
using System.Data;
using System.Text;
using Torvoza.Json;
using Torvoza.Core;
using PluginManager;

namespace Torvoza.Report.Server.BLL
{
    public class ReportScheme
    {
        /// <summary>
        /// 模块编码和用户编号获取方案数据集
        /// </summary>
        /// <param name="json"></param>
        /// <returns>方案数据集</returns> 
        public static ResultDataSet SelectSchemeByModuleIDAndUserNo(string json)
        {
            // Reads the same keys as SelectSchemeListByModuleIDAndUserNo; only the DAL call
            // differs, so the two give different results for identical input.
            JsonParams p = new JsonParams(json);
            string ModuleID = p.GetString("ModuleID");
            string UserNo = p.GetString("UserNo");
            return DAL.ReportScheme.SelectSchemeByModuleIDAndUserNo(ModuleID, UserNo);
        }

        /// <summary>
        /// 模块编码和用户编号获取方案列表
        /// </summary>
        /// <param name="json"></param>
        /// <returns>方案列表</returns> 
        public static ResultDataSet SelectSchemeListByModuleIDAndUserNo(string json)
        {
            JsonParams p = new JsonParams(json);
            string ModuleID = p.GetString("ModuleID");
            string UserNo = p.GetString("UserNo");
            return DAL.ReportScheme.SelectSchemeListByModuleIDAndUserNo(ModuleID, UserNo);
        }

        /// <summary>
        /// 方案编号获得方案明细
        /// </summary>
        /// <param name="json"></param>
        /// <returns>方案明细</returns> 
        public static ResultDataSet SelectSchemeFieldBySchemeID(string json)
        {
            JsonParams p = new JsonParams(json);
            string SchemeID = p.GetString("SchemeID");
            return DAL.ReportScheme.SelectSchemeFieldBySchemeID(SchemeID);
        }

        /// <summary>
        /// 根据方案名称获得方案明细
        /// </summary>
        /// <param name="json"></param>
        /// <returns>方案明细</returns> 
        public static ResultDataSet SelectSchemeFieldBySchemeName(string json)
        {
            // Only the name is passed, with no module or user, unlike ExistsBySchemeName, which
            // narrows by all three.
            JsonParams p = new JsonParams(json);
            string SchemeName = p.GetString("SchemeName");
            return DAL.ReportScheme.SelectSchemeFieldBySchemeName(SchemeName);
        }

        /// <summary>
        /// 设置为默认方案
        /// </summary>
        /// <param name="json"></param>
        /// <returns>是否成功</returns>
        public static ResultObject SetDefaultScheme(string json)
        {
            JsonParams p = new JsonParams(json);
            string ModuleID = p.GetString("ModuleID");
            // This method reads the key UserID, while the lookup and save methods read UserNo, so
            // a caller must send UserID here for the user value to be picked up.
            string UserID = p.GetString("UserID");
            string SchemeID = p.GetString("SchemeID");
            return new ResultObject()
            {
                Result = DAL.ReportScheme.SetDefaultScheme(ModuleID, UserID, SchemeID)
            };
        }

        /// <summary>
        /// 根据模块编码及方案名称判断是否存在
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ResultObject ExistsBySchemeName(string json)
        {
            // Name, module and user number all go to the DAL. Its answer is boxed as object in
            // Result, so callers must cast it back.
            JsonParams p = new JsonParams(json);
            string schemeName = p.GetString("SchemeName");
            string moduleID = p.GetString("ModuleID");
            string UserNo = p.GetString("UserNo");
            return new ResultObject()
            {
                Result = DAL.ReportScheme.ExistsBySchemeName(schemeName, moduleID, UserNo)
            };
        }

        /// <summary>
        /// 根据方案编号删除方案
        /// </summary>
        /// <param name="json"></param>
        /// <returns>删除结果</returns> 
        public static ResultObject DeleteBySchemeID(string json)
        {
            JsonParams p = new JsonParams(json);
            string SchemeID = p.GetString("SchemeID");
            return new ResultObject()
            {
                Result = DAL.ReportScheme.DeleteBySchemeID(SchemeID)
            };
        }

        /// <summary>
        /// SchemeID selects the scheme and SchemeName is the new name; the DAL outcome comes back
        /// in Result.
        /// </summary>
        public static ResultObject RenameSchemeNameBySchemeID(string json)
        {
            JsonParams p = new JsonParams(json);
            string schemeID = p.GetString("SchemeID");
            string schemeName = p.GetString("SchemeName");
            return new ResultObject()
            {
                Result = DAL.ReportScheme.RenameSchemeNameBySchemeID(schemeID, schemeName)
            };
        }

        /// <summary>
        /// Saves the SchemeData DataSet, rebuilt from JSON by GetDataSet, against the existing
        /// scheme named by SchemeID.
        /// </summary>
        public static ResultObject SaveScheme(string json)
        {
            JsonParams p = new JsonParams(json);
            string strSchemeID = p.GetString("SchemeID");
            DataSet SchemeData = p.GetDataSet("SchemeData");
            return new ResultObject()
            {
                Result = DAL.ReportScheme.SaveScheme(strSchemeID, SchemeData)
            };
        }

        /// <summary>
        /// Unlike SaveScheme, no SchemeID is read: the scheme is described by name, module and user
        /// number, with IsDefault read as a bool.
        /// </summary>
        public static ResultObject SaveAsScheme(string json)
        {
            JsonParams p = new JsonParams(json);
            string schemeName = p.GetString("SchemeName");
            string moduleID = p.GetString("ModuleID");
            string userNo = p.GetString("UserNo");
            bool isDefault = p.GetBool("IsDefault");
            DataSet SchemeData = p.GetDataSet("SchemeData");
            return new ResultObject()
            {
                Result = DAL.ReportScheme.SaveAsScheme(schemeName, moduleID, userNo, isDefault, SchemeData)
            };
        }

        /// <summary>
        /// 保存方案并应用到全部
        /// </summary>
        /// <param name="json"></param>
        /// <returns>操作结果</returns> 
        public static ResultObject SaveSchemeAndApplyAll(string json)
        {
            // Reads the keys of SaveScheme and SaveAsScheme together: SchemeID plus name, module,
            // user number, default flag and scheme data.
            JsonParams p = new JsonParams(json);
            string schemeID = p.GetString("SchemeID");
            string schemeName = p.GetString("SchemeName");
            string moduleID = p.GetString("ModuleID");
            string userNo = p.GetString("UserNo");
            bool isDefault = p.GetBool("IsDefault");
            DataSet schemeData = p.GetDataSet("SchemeData");
            return new ResultObject()
            {
                Result = DAL.ReportScheme.SaveSchemeAndApplyAll(schemeID, schemeName, moduleID, userNo, isDefault, schemeData)
            };
        }

        #region byte[]
        /// <summary>
        /// Overload for callers that send the scheme data as compressed bytes instead of JSON. It
        /// calls the same DAL method as the JSON version, but the DAL result is not passed back.
        /// </summary>
        public static void SaveSchemeAndApplyAll(string schemeID, string schemeName, string moduleID, string userNo, bool isDefault, byte[] btOrders)
        {
            // Decompression runs before any DAL work, so btOrders must be in the format
            // ZipService.DecompressBigData expects, or nothing reaches the database layer.
            DataSet SchemeData = ZipService.DecompressBigData(btOrders);
            DAL.ReportScheme.SaveSchemeAndApplyAll(schemeID, schemeName, moduleID, userNo, isDefault, SchemeData);
        }
        #endregion

        /// <summary>
        /// 保存方案到公共方案
        /// </summary>
        /// <param name="json"></param>
        /// <returns>操作成功与否</returns> 
        public static ResultObject SaveToBillPublicScheme(string json)
        {
            JsonParams p = new JsonParams(json);
            string schemeID = p.GetString("SchemeID");
            string moduleID = p.GetString("ModuleID");
            string UserID = p.GetString("UserID");
            // The flag is read under the literal key bIsPublic. This differs from the other keys
            // in this class, which carry no type prefix.
            bool bIsPublic = p.GetBool("bIsPublic");
            // The DAL takes module, user, scheme and flag in that order, which is not the order
            // the keys are read above; keep the argument order when editing.
            return new ResultObject()
            {
                Result = DAL.ReportScheme.SaveToBillPublicScheme(moduleID, UserID, schemeID, bIsPublic)
            };
        }
    }
}
