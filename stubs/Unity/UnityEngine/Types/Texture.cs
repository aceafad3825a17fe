// Stand-in for UnityEngine.Texture (and FilterMode, TextureWrapMode, TextureFormat): an image's size and settings, its pixels kept in memory.
using System;

namespace UnityEngine
{
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

    public enum TextureFormat
    {
        Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, RGBA4444 = 13,
        BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, DXT5 = 12,
        ETC_RGB4 = 34, ETC2_RGBA8 = 47, ASTC_4x4 = 48, R8 = 63
    }

    public class Texture : Object
    {
        // Pixels, bottom row first (x + y * width), as the engine keeps them.
        internal Color32[] m_Pixels;
        internal int m_Width, m_Height;

        protected Texture() { }

        public virtual int width { get => m_Width; set => throw new Exception("Texture.width can't be set on this texture type"); }
        public virtual int height { get => m_Height; set => throw new Exception("Texture.height can't be set on this texture type"); }

        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;

        internal void Allocate(int w, int h)
        {
            m_Width = Math.Max(w, 0);
            m_Height = Math.Max(h, 0);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        // The pixel array, created on first use.
        internal Color32[] Pixels => m_Pixels ?? (m_Pixels = new Color32[m_Width * m_Height]);

        // Index of (x, y) after the wrap mode is applied.
        internal int Index(int x, int y)
        {
            x = Wrap(x, m_Width);
            y = Wrap(y, m_Height);
            return y * m_Width + x;
        }

        int Wrap(int v, int size)
        {
            if (size <= 0) return 0;
            switch (wrapMode)
            {
                case TextureWrapMode.Repeat:
                    v %= size; if (v < 0) v += size; return v;
                case TextureWrapMode.Mirror:
                    int period = size * 2;
                    v %= period; if (v < 0) v += period;
                    return v < size ? v : period - 1 - v;
                default:
                    return v < 0 ? 0 : v >= size ? size - 1 : v;
            }
        }
    }
}
