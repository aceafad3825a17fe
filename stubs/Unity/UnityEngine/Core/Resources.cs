// Stand-in for UnityEngine.Resources and TextAsset: loads files from the Resources folder (text, PNG art, prefab placeholders).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;

        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }

        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(m_Bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }

        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    /// <summary>
    /// Root: env UNITY_RESOURCES, else "Resources" next to the running assembly, else src/Assets/Resources found walking up.
    /// Text assets are .json/.txt/.bytes/.xml/.csv files; Sprite and Texture2D come from .png/.jpg files;
    /// a GameObject (prefab) is a file named &lt;path&gt;.prefab (its content is not read) and loads as a placeholder.
    /// </summary>
    public static class Resources
    {
        static readonly string[] TextExts = { ".json", ".txt", ".bytes", ".xml", ".csv", ".html", ".htm", ".yaml" };
        static readonly string[] ImageExts = { ".png", ".jpg", ".jpeg" };
        static readonly Dictionary<(string, Type), Object> s_Cache = new Dictionary<(string, Type), Object>();
        static string s_Root;

        internal static void ClearCache() { s_Cache.Clear(); }

        public static string RootPath
        {
            get
            {
                if (s_Root != null) return s_Root;
                var env = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
                if (!string.IsNullOrEmpty(env)) return s_Root = env;
                var besideAssembly = Path.Combine(AppContext.BaseDirectory, "Resources");
                if (Directory.Exists(besideAssembly)) return s_Root = besideAssembly;
                for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
                {
                    var candidate = Path.Combine(dir.FullName, "src", "Assets", "Resources");
                    if (Directory.Exists(candidate)) return s_Root = candidate;
                }
                return s_Root = besideAssembly;
            }
            set { s_Root = value; s_Cache.Clear(); }
        }

        public static T Load<T>(string path) where T : Object => (T)Load(path, typeof(T));

        public static Object Load(string path) => Load(path, typeof(Object));

        public static Object Load(string path, Type systemTypeInstance)
        {
            if (string.IsNullOrEmpty(path)) return null;
            path = path.Replace('\\', '/').Trim('/');
            var key = (path, systemTypeInstance);
            if (s_Cache.TryGetValue(key, out var cached) && cached != null) return cached;
            var loaded = LoadFile(path, systemTypeInstance);
            if (loaded != null) s_Cache[key] = loaded;
            return loaded;
        }

        static string Find(string path, string[] exts)
        {
            var basePath = Path.Combine(RootPath, path);
            foreach (var e in exts)
            {
                var f = basePath + e;
                if (File.Exists(f)) return f;
            }
            return null;
        }

        static Object LoadFile(string path, Type type)
        {
            string name = Path.GetFileName(path);
            bool any = type == typeof(Object);
            if (any || type == typeof(GameObject))
            {
                var prefab = Find(path, new[] { ".prefab" });
                if (prefab != null) return SceneBuilder.NewPrefabAsset(name);
                if (!any) return null;
            }
            if (any || type == typeof(TextAsset))
            {
                var f = Find(path, TextExts);
                if (f != null) return new TextAsset(File.ReadAllBytes(f)) { name = name };
                if (!any) return null;
            }
            if (any || type == typeof(Texture2D) || type == typeof(Texture) || type == typeof(Sprite))
            {
                var f = Find(path, ImageExts);
                if (f == null) return null;
                var tex = LoadTexture(File.ReadAllBytes(f), name);
                // Any image loads as a Sprite here, one whole-image sprite with a centre pivot,
                // while Unity gives a Sprite only when the texture was imported as one, with the
                // pivot from its import settings.
                if (type == typeof(Sprite))
                {
                    var sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                    sprite.name = name;
                    return sprite;
                }
                return tex;
            }
            if (typeof(Object).IsAssignableFrom(type))
            {
                // Other asset kinds (audio, fonts, materials): a blank one when a file of that name exists.
                var dir = Path.GetDirectoryName(Path.Combine(RootPath, path));
                if (dir != null && Directory.Exists(dir) && Directory.GetFiles(dir, name + ".*").Any(f => !f.EndsWith(".meta")))
                    return SceneBuilder.CreateBlankAsset(type, name);
            }
            return null;
        }

        // Texture2D.LoadImage gives the texture the image's real size and decodes the pixels when it can.
        internal static Texture2D LoadTexture(byte[] data, string name)
        {
            var tex = new Texture2D(1, 1);
            try { tex.LoadImage(data); }
            catch (Exception) { }
            tex.name = name;
            return tex;
        }
    }
}
