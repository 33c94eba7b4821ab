/*
 * Converts between JSON text and the SDK's string dictionaries through LitJson. The readers parse
 * one flat object and turn every value into a string, and the two named readers only forward to
 * DeserializeJSONToDictionary, so they follow its rules. The writers fill a dictionary of named
 * values and pass it to JsonMapper.ToJson.
 */
using System.Collections.Generic;
using LitJson;

namespace CaldaNix.Internal
{
    /// <summary>
    /// The SDK's JSON texts, written and read with LitJson.
    /// </summary>
    internal class JsonSerializer
    {
        /// <summary>
        /// Reads a flat JSON object; every value is kept as its text.
        /// </summary>
        public static Dictionary<string, string> DeserializeJSONToDictionary(string json)
        {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            JsonData data = JsonMapper.ToObject(json);
            foreach (string key in data.Keys)
            {
                JsonData value = data[key];
                // A string value is kept as its content and a null as null. Any other value, such
                // as a number or a nested object, is kept as its own JSON text, so {"a":1,"b":"x"}
                // gives a = "1" and b = "x".
                dict[key] = value == null ? null : (value.IsString ? (string)value : value.ToJson());
            }
            return dict;
        }

        public static Dictionary<string, string> DeserializeJSONToastAuthInfo(string json)
        {
            return DeserializeJSONToDictionary(json);
        }

        public static IDictionary<string, string> DeserializeTicketRenewalData(string json)
        {
            return DeserializeJSONToDictionary(json);
        }

        public static string SerializeJSONBIData(int osType, string gameVersion, string sdkVersion)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            // The int goes out as a JSON number, not as text, and a null version string is written
            // as JSON null.
            data.Add("osType", osType);
            data.Add("gameVersion", gameVersion);
            data.Add("sdkVersion", sdkVersion);
            return JsonMapper.ToJson(data);
        }

        public static string SerializeJSONLaunchingRequest(int gameNo, string gameId, string gameVersion)
        {
            Dictionary<string, object> data = new Dictionary<string, object>();
            data.Add("gameNo", gameNo);
            data.Add("gameId", gameId);
            data.Add("gameVersion", gameVersion);
            return JsonMapper.ToJson(data);
        }
    }
}
