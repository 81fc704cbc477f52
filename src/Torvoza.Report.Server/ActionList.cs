/*
 * Dispatches named server actions. A static table maps a class name and a method name to a handler
 * that takes a JSON string and returns a Result. The static constructor fills that table once
 * through DicActionsInit, so no lookup can run before registration. CallAction splits the incoming
 * action string at its last dot and finds the handler through TryGetAction and GetAction. It runs
 * the handler when one is found, then serializes either the handler's Result or the lookup error
 * to JSON. CallActionZip compresses that same JSON.
 */
using Torvoza.Core;
using Torvoza.Report.Server.BLL;
using System;
using System.Collections.Generic;

namespace Torvoza.Report.Server
{
    /// <summary>
    /// Action列表操作
    /// </summary>
    public static class ActionList
    {
        /// <summary>
        /// Two-level table: the outer key is the full class name and the inner key is the method
        /// name. Both levels are SortedDictionary with the default string comparer, so lookups are
        /// case-sensitive.
        /// </summary>
        private static readonly SortedDictionary<string, SortedDictionary<string, Func<string, Result>>> _dicActions;

        static ActionList()
        {
            _dicActions = new SortedDictionary<string, SortedDictionary<string, Func<string, Result>>>();
            DicActionsInit();
        }

        /// <summary>
        /// 调用Action
        /// </summary>
        /// <param name="action"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public static string CallAction(string action, string json)
        {
            Func<string, Result> func;
            // Code 0 means the lookup succeeded and func is set. Any other code (5000, 5001, 5002)
            // is serialized as the response without calling anything.
            Result result = TryGetAction(action, out func);
            if (result.Code == 0)
            {
                // The handler's Result replaces the lookup result. An exception thrown by the
                // handler is not caught here and leaves this method.
                result = func(json);
            }

            return Torvoza.Json.Converter.SerializeObject(result);
        }

        /// <summary>
        /// 压缩数据的调用Action
        /// </summary>
        /// <param name="action"></param>
        /// <param name="json"></param>
        /// <returns></returns>
        public static byte[] CallActionZip(string action, string json)
        {
            // Compresses the serialized JSON string produced by CallAction, so the zipped and
            // plain responses carry the same content, error results included.
            return ZipService.CompressFromString(CallAction(action, json));
        }

        #region private method

        /// <summary>
        /// 增加Action
        /// </summary>
        /// <param name="className">类名</param>
        /// <param name="actionName">方法名</param>
        /// <param name="action">Action方法</param>
        private static void AddAction(string className, string actionName, Func<string, Result> action)
        {
            SortedDictionary<string, Func<string, Result>> dicC;
            // The inner dictionary for a class name is created the first time that class registers
            // an action.
            _dicActions.TryGetValue(className, out dicC);
            if (dicC == null)
            {
                dicC = new SortedDictionary<string, Func<string, Result>>();
                _dicActions.Add(className, dicC);
            }
            // The first registration for a class and method wins. A later duplicate is ignored
            // without throwing.
            if (!dicC.ContainsKey(actionName))
            {
                dicC.Add(actionName, action);
            }
        }

        /// <summary>
        /// 获得类方法
        /// </summary>
        /// <param name="className">类名</param>
        /// <param name="actionName">方法名</param>
        /// <returns></returns>
        private static Func<string, Result> GetAction(string className, string actionName)
        {
            SortedDictionary<string, Func<string, Result>> dicC;
            _dicActions.TryGetValue(className, out dicC);
            // A null at either level means the action is unregistered; TryGetAction turns that
            // into code 5002.
            if (dicC == null) return null;

            Func<string, Result> action;
            dicC.TryGetValue(actionName, out action);
            return action;
        }

        /// <summary>
        /// 获得Action
        /// </summary>
        /// <param name="actionUrl"></param>
        /// <param name="func"></param>
        /// <returns></returns>
        private static Result TryGetAction(string actionUrl, out Func<string, Result> func)
        {
            func = null;
            Result result = new Result();

            if (string.IsNullOrEmpty(actionUrl))
            {
                result.Code = 5000;
                result.Message = "未指定参数：action";
                return result;
            }

            // Splitting at the last dot lets the class part contain dots. For example,
            // "Torvoza.Report.Server.BLL.GoodsSize.GetSizeData" gives class
            // "Torvoza.Report.Server.BLL.GoodsSize" and method "GetSizeData".
            int index = actionUrl.LastIndexOf('.');
            if (index < 0)
            {
                result.Code = 5001;
                result.Message = "参数action不符合规范：" + actionUrl;
                return result;
            }

            string className = actionUrl.Substring(0, index);
            // A trailing dot yields an empty method name, which is never registered, so the call
            // ends in code 5002.
            string actionName = actionUrl.Substring(index + 1);

            func = GetAction(className, actionName);
            if (func == null)
            {
                result.Code = 5002;
                result.Message = "未找到方法：" + actionUrl;
                return result;
            }

            // On success the Result is returned as created, with only func filled in.
            return result;
        }

        /// <summary>
        /// 初始化Action列表
        /// </summary>
        private static void DicActionsInit()
        {
            // Keys are full type names, so a caller sends for example
            // "Torvoza.Report.Server.BLL.ReportScheme.SaveScheme". A new handler must match
            // Func<string, Result> and be added here to be reachable.
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "SelectSchemeByModuleIDAndUserNo", ReportScheme.SelectSchemeByModuleIDAndUserNo);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "SelectSchemeListByModuleIDAndUserNo", ReportScheme.SelectSchemeListByModuleIDAndUserNo);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "SelectSchemeFieldBySchemeID", ReportScheme.SelectSchemeFieldBySchemeID);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "SelectSchemeFieldBySchemeName", ReportScheme.SelectSchemeFieldBySchemeName);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "SetDefaultScheme", ReportScheme.SetDefaultScheme);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "DeleteBySchemeID", ReportScheme.DeleteBySchemeID);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "RenameSchemeNameBySchemeID", ReportScheme.RenameSchemeNameBySchemeID);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "SaveScheme", ReportScheme.SaveScheme);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "SaveAsScheme", ReportScheme.SaveAsScheme);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "ExistsBySchemeName", ReportScheme.ExistsBySchemeName);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "SaveToBillPublicScheme", ReportScheme.SaveToBillPublicScheme);
            AddAction("Torvoza.Report.Server.BLL.ReportScheme", "SaveSchemeAndApplyAll", ReportScheme.SaveSchemeAndApplyAll);
            AddAction("Torvoza.Report.Server.BLL.GoodsSize", "GetSizeData", GoodsSize.GetSizeData);
            AddAction("Torvoza.Report.Server.BLL.GoodsSize", "GetSizeDataByGoods_No", GoodsSize.GetSizeDataByGoods_No);
            AddAction("Torvoza.Report.Server.BLL.GoodsSize", "GetSizeClassByGoods_No", GoodsSize.GetSizeClassByGoods_No);
        }
        #endregion
    }
}
