// Stand-in for BetterStreamingAssets: reads files from the StreamingAssets folder next to the app (Application.streamingAssetsPath).
using System;
using System.IO;
using UnityEngine;

public static class BetterStreamingAssets
{
    static string s_Root;

    public static void Initialize() => s_Root = Path.GetFullPath(Application.streamingAssetsPath);

    /// <summary>False for a missing file, a folder or a path leaving the StreamingAssets folder.</summary>
    public static bool FileExists(string path)
    {
        string full = Resolve(path);
        return full != null && File.Exists(full);
    }

    public static byte[] ReadAllBytes(string path)
    {
        string full = Resolve(path);
        if (full == null || !File.Exists(full)) throw new FileNotFoundException("File not found in StreamingAssets: " + path, path);
        return File.ReadAllBytes(full);
    }

    static string Resolve(string path)
    {
        if (s_Root == null) throw new InvalidOperationException("BetterStreamingAssets.Initialize() has not been called.");
        if (string.IsNullOrEmpty(path)) return null;
        string full = Path.GetFullPath(Path.Combine(s_Root, path.Replace('\\', '/').TrimStart('/')));
        return full.StartsWith(s_Root + Path.DirectorySeparatorChar, StringComparison.Ordinal) ? full : null;
    }
}
