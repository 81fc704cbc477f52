/*
 * Serializes any value to JSON with Newtonsoft's default settings.
 */
using Newtonsoft.Json;

namespace Torvoza.Json
{
    public static class Converter
    {
        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
