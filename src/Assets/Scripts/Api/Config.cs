using System.Globalization;
using Newtonsoft.Json.Linq;
using UnityEngine;

namespace Assets.Scripts.Api
{
    /// <summary>
    /// The game's settings, read once from the Resources text asset "config" (a JSON object).
    /// Keys: devMode, test_auth_token, npcType, appName, npc_scale_factor, api_url.
    /// A missing key reads as false, "" or the default scale of 1.
    /// </summary>
    public static class Config
    {
        private static JObject values;

        public static bool IS_DEV_MODE
        {
            get { return GetConfigBool("devMode"); }
        }

        private static JObject Values
        {
            get
            {
                if (values == null)
                {
                    TextAsset asset = Resources.Load<TextAsset>("config");
                    if (asset == null || string.IsNullOrEmpty(asset.text))
                    {
                        Debug.LogError("Config: Resources/config is missing");
                        values = new JObject();
                    }
                    else
                    {
                        values = JObject.Parse(asset.text);
                    }
                }
                return values;
            }
        }

        public static bool GetConfigBool(string key)
        {
            JToken token = Values[key];
            if (token == null || token.Type == JTokenType.Null)
                return false;

            if (token.Type == JTokenType.Boolean)
                return token.Value<bool>();

            if (token.Type == JTokenType.Integer)
                return token.Value<long>() != 0;

            string text = token.ToString().Trim().ToLowerInvariant();
            return text == "true" || text == "1" || text == "yes";
        }

        public static string GetConfigString(string key)
        {
            JToken token = Values[key];
            if (token == null || token.Type == JTokenType.Null)
                return string.Empty;

            return token.Type == JTokenType.String ? token.Value<string>() : token.ToString(Newtonsoft.Json.Formatting.None);
        }

        public static float GetConfigNPCScaleFactor()
        {
            JToken token = Values["npc_scale_factor"];
            if (token != null && (token.Type == JTokenType.Float || token.Type == JTokenType.Integer) && token.Value<float>() > 0)
                return token.Value<float>();

            float factor;
            if (float.TryParse(GetConfigString("npc_scale_factor"), NumberStyles.Float, CultureInfo.InvariantCulture, out factor) && factor > 0)
                return factor;

            return 1f;
        }
    }
}
