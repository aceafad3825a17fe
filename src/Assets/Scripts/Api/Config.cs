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
            return token != null && token.Value<bool>();
        }

        public static string GetConfigString(string key)
        {
            return (string)Values[key] ?? string.Empty;
        }

        public static float GetConfigNPCScaleFactor()
        {
            JToken token = Values["npc_scale_factor"];
            return token != null ? token.Value<float>() : 1f;
        }
    }
}
