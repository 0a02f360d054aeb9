/*
 * Converts JSON text into plain CPDictionary, CPList and primitive values by walking Newtonsoft's
 * token tree, and serializes such values back with default settings.
 */
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Infragistics
{
    public static class NativeJSONUtility
    {
        public static object Parse(string json)
        {
            using (JsonTextReader reader = new JsonTextReader(new StringReader(json)))
            {
                // Keeps date-like strings as strings instead of turning them into DateTime.
                reader.DateParseHandling = DateParseHandling.None;
                return ToNative(JToken.ReadFrom(reader));
            }
        }

        public static string Serialize(object value)
        {
            return JsonConvert.SerializeObject(value);
        }

        private static object ToNative(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    CPDictionary dictionary = new CPDictionary();
                    foreach (JProperty property in ((JObject)token).Properties())
                    {
                        // Recursion converts nested objects and arrays before they are stored.
                        dictionary[property.Name] = ToNative(property.Value);
                    }
                    return dictionary;
                case JTokenType.Array:
                    CPList list = new CPList();
                    foreach (JToken item in (JArray)token)
                    {
                        list.Add(ToNative(item));
                    }
                    return list;
                default:
                    // Leaf tokens give their raw value: integers that fit come out as long,
                    // fractions as double, and JSON null as null.
                    return ((JValue)token).Value;
            }
        }
    }
}
