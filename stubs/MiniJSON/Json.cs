// Stand-in for MiniJSON (the one-file JSON reader/writer): Deserialize gives Dictionary<string, object>,
// List<object>, long, double, string, bool or null (null for text that is not JSON); Serialize writes
// those back. The work is done by Newtonsoft.Json.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MiniJSON
{
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                {
                    var token = JToken.ReadFrom(reader);
                    return reader.Read() ? null : toPlain(token);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            // Objects that are not lists, dictionaries, strings, numbers or bools come out as JSON
            // objects of their public members here, unlike MiniJSON, which writes their ToString()
            // as a string.
            return JsonConvert.SerializeObject(obj);
        }

        static object toPlain(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    var dict = new Dictionary<string, object>();
                    foreach (var property in ((JObject)token).Properties()) dict[property.Name] = toPlain(property.Value);
                    return dict;
                case JTokenType.Array:
                    return token.Select(toPlain).ToList();
                case JTokenType.Integer:
                    var value = ((JValue)token).Value;
                    return value is long ? value : (object)token.ToObject<double>();
                case JTokenType.Float: return token.ToObject<double>();
                case JTokenType.Boolean: return token.ToObject<bool>();
                case JTokenType.Null: return null;
                default: return token.ToObject<string>();
            }
        }
    }
}
