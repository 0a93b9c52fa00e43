/*
 * Newtonsoft.Json helpers for reading and writing objects as JSON; FromJson is a plain static
 * method, not an extension.
 */
using Newtonsoft.Json;

namespace Gravity
{
    public static class JsonExtension
    {
        /// <summary>
        /// Throws on text that is not JSON.
        /// </summary>
        public static T FromJson<T>(string json)
        {
            return JsonConvert.DeserializeObject<T>(json);
        }

        public static string ToJson(this object obj, Formatting formatting = Formatting.None, JsonConverter converter = null)
        {
            // A null converter takes the overload without converters, serializing with default
            // settings and the chosen formatting.
            if (converter == null)
            {
                return JsonConvert.SerializeObject(obj, formatting);
            }
            return JsonConvert.SerializeObject(obj, formatting, converter);
        }
    }
}
