// Stand-in for OneSignalPush.MiniJSON: JSON text to and from dictionaries, lists, strings, numbers and bools (through Newtonsoft.Json).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace OneSignalPush.MiniJSON
{
    public static class Json
    {
        /// <summary>Dictionary&lt;string, object&gt;, List&lt;object&gt;, string, long, double, bool or null; null for text that is not JSON.</summary>
        public static object Deserialize(string json)
        {
            if (json == null) return null;
            try { return Convert(JToken.Parse(json)); }
            catch (JsonException) { return null; }
        }

        public static string Serialize(object obj) => JsonConvert.SerializeObject(obj);

        static object Convert(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Object:
                    return ((JObject)token).Properties().ToDictionary(p => p.Name, p => Convert(p.Value));
                case JTokenType.Array:
                    return token.Select(Convert).ToList();
                case JTokenType.Integer: return token.Value<long>();
                case JTokenType.Float: return token.Value<double>();
                case JTokenType.Boolean: return token.Value<bool>();
                case JTokenType.Null:
                case JTokenType.Undefined: return null;
                default: return token.ToString();
            }
        }
    }
}
