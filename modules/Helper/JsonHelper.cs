/*
 * Thin wrappers over Newtonsoft JsonConvert with its default settings, turning JSON text into
 * typed objects and objects back into text.
 */
using Newtonsoft.Json;

namespace QuaviNia.XTime.Helper
{
    /// <summary>
    /// Json序列化
    /// </summary>
    public static class JsonHelper
    {
        /// <summary>
        /// JSON text "null" yields the default of T rather than an exception.
        /// </summary>
        public static T Deserialize<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string SerializeObject(object value)
        {
            return JsonConvert.SerializeObject(value);
        }
    }
}
