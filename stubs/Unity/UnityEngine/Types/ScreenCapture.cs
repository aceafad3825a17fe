// Stand-in for UnityEngine.ScreenCapture: nothing is drawn, so a capture is a blank opaque image of the screen's size.
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {
        /// <summary>Writes a blank Screen.width x Screen.height PNG; a relative name is put under persistentDataPath, as on a phone.</summary>
        public static void CaptureScreenshot(string filename) => CaptureScreenshot(filename, 1);

        public static void CaptureScreenshot(string filename, int superSize)
        {
            var tex = CaptureScreenshotAsTexture(superSize);
            string path = Path.IsPathRooted(filename) ? filename : Path.Combine(Application.persistentDataPath, filename);
            var dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
            File.WriteAllBytes(path, tex.EncodeToPNG());
        }

        public static Texture2D CaptureScreenshotAsTexture() => CaptureScreenshotAsTexture(1);

        public static Texture2D CaptureScreenshotAsTexture(int superSize)
        {
            int scale = superSize < 1 ? 1 : superSize;
            var tex = new Texture2D(Screen.width * scale, Screen.height * scale, TextureFormat.RGBA32, false);
            var px = tex.Pixels;
            var black = new Color32(0, 0, 0, 255);
            for (int i = 0; i < px.Length; i++) px[i] = black;
            return tex;
        }
    }
}
