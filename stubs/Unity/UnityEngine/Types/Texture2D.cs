// Stand-in for UnityEngine.Texture2D: pixels kept in memory; LoadImage reads PNG; EncodeToPNG writes a real PNG.
using System;

namespace UnityEngine
{
    public class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height, textureFormat, mipChain, false) { }

        /// <summary>
        /// mipChain and linear are ignored here, so no mip levels are kept and no colour space is
        /// applied, whereas Unity allocates mipmaps and treats the data as linear when asked.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            Allocate(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        // Number of Apply calls so far (the pixels are always current; Apply only marks the upload).
        internal int m_ApplyCount;

        public Color GetPixel(int x, int y) => Pixels.Length == 0 ? new Color(0, 0, 0, 0) : (Color)Pixels[Index(x, y)];

        public Color[] GetPixels() => GetPixels(0, 0, m_Width, m_Height);

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            CheckBlock(x, y, blockWidth, blockHeight);
            var result = new Color[blockWidth * blockHeight];
            var px = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    result[j * blockWidth + i] = px[(y + j) * m_Width + x + i];
            return result;
        }

        public void SetPixels(Color[] colors) => SetPixels(0, 0, m_Width, m_Height, colors);

        public void SetPixels(int x, int y, int blockWidth, int blockHeight, Color[] colors)
        {
            if (colors == null) throw new ArgumentNullException(nameof(colors));
            CheckBlock(x, y, blockWidth, blockHeight);
            if (colors.Length < blockWidth * blockHeight)
                throw new ArgumentException("Array size must be at least width*height");
            var px = Pixels;
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    px[(y + j) * m_Width + x + i] = colors[j * blockWidth + i];
        }

        void CheckBlock(int x, int y, int w, int h)
        {
            if (x < 0 || y < 0 || w < 0 || h < 0 || x + w > m_Width || y + h > m_Height)
                throw new ArgumentException($"Texture2D block ({x}, {y}, {w}, {h}) is outside the {m_Width}x{m_Height} texture");
        }

        public void Apply() => m_ApplyCount++;

        /// <summary>
        /// With no active RenderTexture this stub writes transparent black, where Unity reads from
        /// the screen; recalculateMipMaps is ignored.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            var rt = RenderTexture.active;
            int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
            var px = Pixels;
            for (int j = 0; j < h; j++)
                for (int i = 0; i < w; i++)
                {
                    int dx = destX + i, dy = destY + j;
                    if (dx < 0 || dy < 0 || dx >= m_Width || dy >= m_Height) continue;
                    Color32 c = default;
                    if (rt != null)
                    {
                        int x = sx + i, y = sy + j;
                        if (x >= 0 && y >= 0 && x < rt.width && y < rt.height) c = rt.Pixels[y * rt.width + x];
                    }
                    px[dy * m_Width + dx] = c;
                }
        }

        /// <summary>
        /// Replaces size and pixels with the PNG in data; for a PNG the reader cannot decode the size is real and
        /// the pixels blank. False (texture unchanged) when data is no PNG.
        /// </summary>
        public bool LoadImage(byte[] data) => LoadImage(data, false);

        /// <summary>
        /// Only PNG loads here, while Unity also reads JPG; markNonReadable is ignored, so the
        /// pixels stay readable where Unity would drop its CPU copy.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            if (data == null || data.Length == 0) return false;
            if (Png.IsPng(data))
            {
                Color32[] decoded = null;
                int w, h;
                try { decoded = Png.Decode(data, out w, out h); }
                catch (Exception) { Png.ReadSize(data, out w, out h); }
                if (w <= 0 || h <= 0) return false;
                Allocate(w, h);
                if (decoded != null) m_Pixels = decoded;
                format = TextureFormat.RGBA32;
                return true;
            }
            return false;
        }

        public byte[] EncodeToPNG() => Png.Encode(Pixels, m_Width, m_Height);
    }
}
