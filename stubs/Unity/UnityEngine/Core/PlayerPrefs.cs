// Stand-in for UnityEngine.PlayerPrefs: typed key/value pairs kept in playerprefs.json under Application.persistentDataPath, written on every change.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        const string FileName = "playerprefs.json";
        static readonly object s_Lock = new object();
        static Dictionary<string, JToken> s_Values;
        static string s_LoadedFrom;

        static string FilePath => Path.Combine(Application.persistentDataPath, FileName);

        internal static void ClearCache() { lock (s_Lock) { s_Values = null; s_LoadedFrom = null; } }

        static Dictionary<string, JToken> Values
        {
            get
            {
                var path = FilePath;
                if (s_Values == null || s_LoadedFrom != path)
                {
                    s_Values = new Dictionary<string, JToken>();
                    s_LoadedFrom = path;
                    if (File.Exists(path))
                    {
                        try
                        {
                            foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties()) s_Values[p.Name] = p.Value;
                        }
                        catch (Exception e) { Debug.LogWarning("PlayerPrefs: unreadable " + path + ": " + e.Message); }
                    }
                }
                return s_Values;
            }
        }

        static void Write()
        {
            var o = new JObject();
            foreach (var kv in s_Values) o[kv.Key] = kv.Value;
            File.WriteAllText(s_LoadedFrom, o.ToString());
        }

        /// <summary>
        /// Each Set writes the whole file at once; Unity writes to disk only on Save or quit.
        /// </summary>
        static void Set(string key, JToken value)
        {
            lock (s_Lock) { Values[key] = value; Write(); }
        }

        static JToken Get(string key)
        {
            lock (s_Lock) return Values.TryGetValue(key, out var v) ? v : null;
        }

        public static void SetInt(string key, int value) => Set(key, new JValue(value));
        public static void SetString(string key, string value) => Set(key, new JValue(value ?? ""));

        // A key of another type reads as the default, as Unity's does.
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Get(key) is JValue v && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Get(key) is JValue v && v.Type == JTokenType.String ? (string)v : defaultValue;

        public static bool HasKey(string key) => Get(key) != null;

        public static void DeleteKey(string key)
        {
            lock (s_Lock) { if (Values.Remove(key)) Write(); }
        }

        public static void Save()
        {
            lock (s_Lock) { var _ = Values; Write(); }
        }
    }
}
