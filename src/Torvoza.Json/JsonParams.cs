/*
 * Wraps an action's JSON argument object and reads named values from it as strings, flags or a
 * DataSet.
 */
using System.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Torvoza.Json
{
    /// <summary>
    /// Action 的 JSON 参数
    /// </summary>
    public class JsonParams
    {
        private readonly JObject _params;

        public JsonParams(string json)
        {
            // Blank text gives an empty object; text that is not a JSON object makes JObject.Parse
            // throw.
            _params = string.IsNullOrWhiteSpace(json) ? new JObject() : JObject.Parse(json);
        }

        public string GetString(string name)
        {
            JToken token = _params[name];
            // Missing or null values give an empty string; a string gives its text without quotes,
            // the number 5 gives "5", and true gives "True", which GetBool accepts ignoring case.
            return token == null || token.Type == JTokenType.Null ? string.Empty : token.ToString();
        }

        public bool GetBool(string name)
        {
            string value = GetString(name);
            return value == "1" || value.Equals("true", System.StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// 数据集：{ "表名": [ { "栏位": 值, ... }, ... ], ... }
        /// </summary>
        public DataSet GetDataSet(string name)
        {
            JToken token = _params[name];
            if (token == null || token.Type == JTokenType.Null) return new DataSet();
            return token.ToObject<DataSet>();
        }
    }
}
