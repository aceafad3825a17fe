using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using UnityEngine;

namespace Welsano.Helpers
{
    /// <summary>
    /// Small helpers shared by the screens: the player's locale, colours from theme strings,
    /// cache keys, text clean-up and prefab instancing.
    /// </summary>
    public static class Utils
    {
        const string LOCALE_PREFS_KEY = "_locale_code";

        /// <summary>
        /// Display names of the locales, each in its own language.
        /// </summary>
        static readonly Dictionary<string, string> languageNames = new Dictionary<string, string>
        {
            { "en", "English" },
            { "fr", "Français" },
        };

        #region Locale
        /// <summary>
        /// The locale the player chose, or the configuration's default when none was chosen or
        /// the chosen one is no longer offered. It names Resources/Languages/&lt;code&gt; and
        /// Resources/Flags/&lt;code&gt;.
        /// </summary>
        public static string GetLocaleCode()
        {
            string code = PlayerPrefs.GetString(LOCALE_PREFS_KEY, string.Empty);

            if (string.IsNullOrEmpty(code) || !IsLocaleAvailable(code))
            {
                code = LangaugeList.defaultLang;
            }

            return code;
        }

        public static void SetLocaleCode(string code)
        {
            if (string.IsNullOrEmpty(code))
            {
                return;
            }

            PlayerPrefs.SetString(LOCALE_PREFS_KEY, code);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// The language's own name, e.g. "Français" for "fr"; an unknown code is shown upper-cased.
        /// </summary>
        public static string GetLanguageName(string localeCode)
        {
            if (string.IsNullOrEmpty(localeCode))
            {
                return string.Empty;
            }

            string name;
            if (languageNames.TryGetValue(localeCode.ToLowerInvariant(), out name))
            {
                return name;
            }

            return localeCode.ToUpperInvariant();
        }

        /// <summary>
        /// Before the configuration has loaded every code counts as available.
        /// </summary>
        static bool IsLocaleAvailable(string code)
        {
            if (LangaugeList.langaugeList == null || LangaugeList.langaugeList.availables == null || LangaugeList.langaugeList.availables.Count == 0)
            {
                return true;
            }

            foreach (ConfigBig.Available available in LangaugeList.langaugeList.availables)
            {
                if (available != null && available.code == code)
                {
                    return true;
                }
            }

            return false;
        }
        #endregion

        #region Device and store
        /// <summary>
        /// Whether the device is an iPhone with a notch (iPhone X and later), which are the ones
        /// taller than 2:1.
        /// </summary>
        public static bool CheckIfSeriesX()
        {
#if UNITY_IOS
            if (Screen.width <= 0 || Screen.height <= 0)
            {
                return false;
            }
            float ratio = (float)Mathf.Max(Screen.width, Screen.height) / Mathf.Min(Screen.width, Screen.height);
            return ratio > 2.1f;
#else
            return false;
#endif
        }

        /// <summary>
        /// This app's store page from the configuration (payload.game.app.store).
        /// </summary>
        public static string GetStoreLink()
        {
            ConfigBig.Store store = GameManager.Instance.getGameData().GetBigConfig().payload.game.app.store;
#if UNITY_IOS
            return store.ios.url;
#else
            return store.android.url;
#endif
        }
        #endregion

        #region Colours
        /// <summary>
        /// Parses "#RRGGBB" or "#RRGGBBAA" (the # may be left out). Anything else gives white.
        /// </summary>
        public static UnityEngine.Color Color(string hex)
        {
            if (string.IsNullOrEmpty(hex))
            {
                return UnityEngine.Color.white;
            }

            string s = hex.Trim();
            if (s.StartsWith("#"))
            {
                s = s.Substring(1);
            }

            uint value;
            if ((s.Length != 6 && s.Length != 8)
                || !uint.TryParse(s, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out value))
            {
                Debug.LogWarning("Utils.Color: not a colour: " + hex);
                return UnityEngine.Color.white;
            }

            if (s.Length == 6)
            {
                value = (value << 8) | 0xFF;
            }

            float r = ((value >> 24) & 0xFF) / 255f;
            float g = ((value >> 16) & 0xFF) / 255f;
            float b = ((value >> 8) & 0xFF) / 255f;
            float a = (value & 0xFF) / 255f;

            return new UnityEngine.Color(r, g, b, a);
        }
        #endregion

        #region Text
        /// <summary>
        /// A cache key for a URL: the URL without its query or fragment, with every character
        /// other than letters, digits, '.', '-' and '_' replaced by '_'.
        /// </summary>
        public static string UrlAsKey(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return string.Empty;
            }

            string s = url;
            int cut = s.IndexOfAny(new[] { '?', '#' });
            if (cut >= 0)
            {
                s = s.Substring(0, cut);
            }

            StringBuilder sb = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                bool keep = (c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') || c == '.' || c == '-' || c == '_';
                sb.Append(keep ? c : '_');
            }

            return sb.ToString();
        }

        /// <summary>
        /// Drops markup tags from a text; a line break tag becomes a new line.
        /// </summary>
        public static string RemoveHTMLTagsFromText(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return text;
            }

            string s = Regex.Replace(text, @"<\s*br\s*/?\s*>", "\n", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"<[^>]*>", string.Empty);

            return s;
        }
        #endregion

        #region Objects
        public static GameObject Instantiate(GameObject prefab)
        {
            GameObject go = Object.Instantiate(prefab);
            go.name = prefab.name;
            return go;
        }

        /// <summary>
        /// Puts an ad prefab's instance under parent at child position index (or last when the
        /// parent has fewer children). Null when the prefab is missing.
        /// </summary>
        public static GameObject CreateAd(GameObject prefab, Transform parent, int index)
        {
            if (prefab == null)
            {
                Debug.LogError("Utils.CreateAd: the ad prefab is missing");
                return null;
            }

            GameObject go = Object.Instantiate(prefab, parent, false);
            go.name = prefab.name;
            go.transform.localScale = Vector3.one;
            go.transform.localPosition = Vector3.zero;

            if (parent != null && index >= 0 && index < parent.childCount)
            {
                go.transform.SetSiblingIndex(index);
            }

            return go;
        }
        #endregion
    }
}
