// Stand-in for the maker's base library (Us.Standard.*): JSON, handed on to Newtonsoft.Json.
using Newtonsoft.Json;

namespace Us.Standard.BrateBex
{
    /// <summary>
    /// JSON序列化
    /// </summary>
    public class UsKJSONTools
    {
        public static string SerializeObject(object o, bool isIndented = false)
        {
            return JsonConvert.SerializeObject(o, isIndented ? Formatting.Indented : Formatting.None);
        }

        public static T DeserializeObject<T>(string sJSON)
        {
            return JsonConvert.DeserializeObject<T>(sJSON);
        }
    }
}
