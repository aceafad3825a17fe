// Stand-in for UnityEngine.RenderTexture: an off-screen image whose pixels are kept in memory (Graphics.Blit writes them).
using System;

namespace UnityEngine
{
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Shadowmap = 3, RGB565 = 4, ARGB4444 = 5, ARGB1555 = 6, Default = 7, DefaultHDR = 9, ARGBFloat = 11, R8 = 16 }

    public class RenderTexture : Texture
    {
        bool m_Created;

        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("RenderTexture size must be positive");
            m_Width = width;
            m_Height = height;
            this.depth = depth;
            this.format = format;
        }

        /// <summary>The target that ReadPixels reads and Blit leaves behind.</summary>
        public static RenderTexture active { get; set; }

        public override int width { get => m_Width; set { m_Width = value; Release(); } }
        public override int height { get => m_Height; set { m_Height = value; Release(); } }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }

        public bool Create()
        {
            if (!m_Created) { Allocate(m_Width, m_Height); m_Created = true; }
            return true;
        }

        public void Release()
        {
            m_Pixels = null;
            m_Created = false;
        }

        public static RenderTexture GetTemporary(int width, int height, int depthBuffer) => GetTemporary(width, height, depthBuffer, RenderTextureFormat.Default);

        /// <summary>
        /// Each call makes a new texture, and ReleaseTemporary only frees its pixels, while Unity's
        /// GetTemporary reuses a pooled texture of matching settings.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format)
        {
            var rt = new RenderTexture(width, height, depthBuffer, format) { name = "TempBuffer" };
            rt.Create();
            return rt;
        }

        public static void ReleaseTemporary(RenderTexture temp)
        {
            if (temp == null) return;
            temp.Release();
        }
    }
}
