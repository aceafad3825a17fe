// Stand-in for UnityEngine.Graphics: Blit copies pixel data into the target (scaled when sizes differ); shaders are not run.
namespace UnityEngine
{
    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => Blit(source, dest, null, -1);

        /// <summary>
        /// Copies source into dest and leaves dest active. A material whose shader name says "Transparent" draws
        /// source over dest by its alpha; other materials copy (their effect is not computed). A null dest is the
        /// screen, which keeps nothing.
        /// </summary>
        public static void Blit(Texture source, RenderTexture dest, Material mat, int pass)
        {
            RenderTexture.active = dest;
            if (dest == null || source == null) return;
            dest.Create();
            bool blend = mat != null && mat.shader != null && mat.shader.name.Contains("Transparent");
            var src = source.Pixels;
            var dst = dest.Pixels;
            int sw = source.width, sh = source.height, dw = dest.width, dh = dest.height;
            if (sw <= 0 || sh <= 0) return;
            if (!blend && sw == dw && sh == dh)
            {
                System.Array.Copy(src, dst, dst.Length);
                return;
            }
            for (int y = 0; y < dh; y++)
            {
                int sy = (int)((y + 0.5f) * sh / dh);
                for (int x = 0; x < dw; x++)
                {
                    int sx = (int)((x + 0.5f) * sw / dw);
                    var c = src[sy * sw + sx];
                    int i = y * dw + x;
                    dst[i] = blend ? Over(c, dst[i]) : c;
                }
            }
        }

        static Color32 Over(Color32 top, Color32 bottom)
        {
            float a = top.a / 255f;
            return new Color32(
                (byte)(top.r * a + bottom.r * (1 - a) + 0.5f),
                (byte)(top.g * a + bottom.g * (1 - a) + 0.5f),
                (byte)(top.b * a + bottom.b * (1 - a) + 0.5f),
                (byte)System.Math.Min(255, top.a + bottom.a * (1 - a) + 0.5f));
        }
    }
}
