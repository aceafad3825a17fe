// Stand-in for UnityEngine.ScreenCapture: nothing is drawn, so a capture is a blank opaque image of the screen's size.
using System.IO;

namespace UnityEngine
{
    public static class ScreenCapture
    {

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
