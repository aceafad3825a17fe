// Stand-in for the engine's image codec (used by Texture2D.LoadImage/EncodeToPNG): a small own PNG reader and writer.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    internal static class Png
    {
        static readonly byte[] Signature = { 0x89, (byte)'P', (byte)'N', (byte)'G', 0x0D, 0x0A, 0x1A, 0x0A };
        static uint[] s_CrcTable;

        internal static bool IsPng(byte[] d)
        {
            if (d == null || d.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (d[i] != Signature[i]) return false;
            return true;
        }

        static int BigEndian(byte[] d, int o) => (d[o] << 24) | (d[o + 1] << 16) | (d[o + 2] << 8) | d[o + 3];

        /// <summary>Width and height from the IHDR chunk; false when the bytes are no PNG.</summary>
        internal static bool ReadSize(byte[] d, out int width, out int height)
        {
            width = height = 0;
            if (!IsPng(d) || d.Length < 24) return false;
            width = BigEndian(d, 16);
            height = BigEndian(d, 20);
            return width > 0 && height > 0;
        }

        /// <summary>
        /// Decodes a non-interlaced PNG (any colour type, bit depth 1 to 16) into RGBA pixels, bottom row first as
        /// a texture keeps them. Returns null when the image uses something this reader does not handle.
        /// </summary>
        internal static Color32[] Decode(byte[] d, out int width, out int height)
        {
            if (!ReadSize(d, out width, out height)) return null;
            int bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, trns = null;
            var idat = new MemoryStream();
            int pos = 8;
            while (pos + 8 <= d.Length)
            {
                int len = BigEndian(d, pos);
                string type = System.Text.Encoding.ASCII.GetString(d, pos + 4, 4);
                int data = pos + 8;
                if (len < 0 || data + len > d.Length) return null;
                switch (type)
                {
                    case "IHDR":
                        bitDepth = d[data + 8]; colorType = d[data + 9]; interlace = d[data + 12];
                        break;
                    case "PLTE":
                        palette = new byte[len]; Array.Copy(d, data, palette, 0, len);
                        break;
                    case "tRNS":
                        trns = new byte[len]; Array.Copy(d, data, trns, 0, len);
                        break;
                    case "IDAT":
                        idat.Write(d, data, len);
                        break;
                }
                if (type == "IEND") break;
                pos = data + len + 4;
            }
            // An interlaced (Adam7) image makes this decoder give null, while Unity's PNG decoder
            // reads interlaced images.
            if (interlace != 0) return null;
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 3: channels = 1; if (palette == null) return null; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return null;
            }
            if (bitDepth != 1 && bitDepth != 2 && bitDepth != 4 && bitDepth != 8 && bitDepth != 16) return null;
            int bitsPerPixel = channels * bitDepth;
            int bpp = Math.Max(1, bitsPerPixel / 8);
            int stride = (width * bitsPerPixel + 7) / 8;

            byte[] raw;
            idat.Position = 0;
            using (var z = new ZLibStream(idat, CompressionMode.Decompress))
            using (var outMs = new MemoryStream())
            {
                z.CopyTo(outMs);
                raw = outMs.ToArray();
            }
            if (raw.Length < (long)(stride + 1) * height) return null;

            var prev = new byte[stride];
            var cur = new byte[stride];
            var pixels = new Color32[width * height];
            for (int row = 0; row < height; row++)
            {
                int off = row * (stride + 1);
                byte filter = raw[off];
                Array.Copy(raw, off + 1, cur, 0, stride);
                Unfilter(filter, cur, prev, bpp);
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                    pixels[y * width + x] = ReadPixel(cur, x, colorType, bitDepth, channels, palette, trns);
                var t = prev; prev = cur; cur = t;
            }
            return pixels;
        }

        static void Unfilter(byte filter, byte[] cur, byte[] prev, int bpp)
        {
            for (int i = 0; i < cur.Length; i++)
            {
                int a = i >= bpp ? cur[i - bpp] : 0;
                int b = prev[i];
                int c = i >= bpp ? prev[i - bpp] : 0;
                int add;
                switch (filter)
                {
                    case 1: add = a; break;
                    case 2: add = b; break;
                    case 3: add = (a + b) / 2; break;
                    case 4:
                        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        add = pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
                        break;
                    default: add = 0; break;
                }
                cur[i] = (byte)(cur[i] + add);
            }
        }

        // One sample (channel value) as 8 bits.
        static int Sample(byte[] row, int index, int bitDepth)
        {
            switch (bitDepth)
            {
                case 16: return row[index * 2];
                case 8: return row[index];
                default:
                    int bit = index * bitDepth;
                    int v = (row[bit >> 3] >> (8 - bitDepth - (bit & 7))) & ((1 << bitDepth) - 1);
                    return v;
            }
        }

        static int Sample16(byte[] row, int index) => (row[index * 2] << 8) | row[index * 2 + 1];

        static Color32 ReadPixel(byte[] row, int x, int colorType, int bitDepth, int channels, byte[] palette, byte[] trns)
        {
            int i = x * channels;
            if (colorType == 3)
            {
                int idx = Sample(row, x, bitDepth);
                if (idx * 3 + 2 >= palette.Length) return new Color32(0, 0, 0, 255);
                byte alpha = trns != null && idx < trns.Length ? trns[idx] : (byte)255;
                return new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], alpha);
            }
            int scale = bitDepth < 8 ? 255 / ((1 << bitDepth) - 1) : 1;
            if (colorType == 0 || colorType == 4)
            {
                int g = Sample(row, i, bitDepth) * scale;
                byte alpha = 255;
                if (colorType == 4) alpha = (byte)Sample(row, i + 1, bitDepth);
                else if (trns != null && trns.Length >= 2)
                {
                    int key = (trns[0] << 8) | trns[1];
                    int raw = bitDepth == 16 ? Sample16(row, i) : Sample(row, i, bitDepth);
                    if (raw == key) alpha = 0;
                }
                return new Color32((byte)g, (byte)g, (byte)g, alpha);
            }
            byte r = (byte)Sample(row, i, bitDepth), gg = (byte)Sample(row, i + 1, bitDepth), bb = (byte)Sample(row, i + 2, bitDepth);
            byte a = 255;
            if (colorType == 6) a = (byte)Sample(row, i + 3, bitDepth);
            else if (trns != null && trns.Length >= 6)
            {
                bool match = bitDepth == 16
                    ? Sample16(row, i) == ((trns[0] << 8) | trns[1]) && Sample16(row, i + 1) == ((trns[2] << 8) | trns[3]) && Sample16(row, i + 2) == ((trns[4] << 8) | trns[5])
                    : r == trns[1] && gg == trns[3] && bb == trns[5];
                if (match) a = 0;
            }
            return new Color32(r, gg, bb, a);
        }

        /// <summary>Writes an 8-bit RGBA PNG; pixels are bottom row first, as a texture keeps them.</summary>
        internal static byte[] Encode(Color32[] pixels, int width, int height)
        {
            int stride = width * 4;
            var raw = new byte[(stride + 1) * height];
            for (int row = 0; row < height; row++)
            {
                int y = height - 1 - row;
                int off = row * (stride + 1);
                raw[off] = 0; // filter: none
                for (int x = 0; x < width; x++)
                {
                    var p = pixels[y * width + x];
                    int o = off + 1 + x * 4;
                    raw[o] = p.r; raw[o + 1] = p.g; raw[o + 2] = p.b; raw[o + 3] = p.a;
                }
            }
            byte[] compressed;
            using (var ms = new MemoryStream())
            {
                using (var z = new ZLibStream(ms, CompressionLevel.Fastest, leaveOpen: true)) z.Write(raw, 0, raw.Length);
                compressed = ms.ToArray();
            }
            var outMs = new MemoryStream();
            outMs.Write(Signature, 0, Signature.Length);
            var ihdr = new byte[13];
            PutBigEndian(ihdr, 0, width);
            PutBigEndian(ihdr, 4, height);
            ihdr[8] = 8;  // bit depth
            ihdr[9] = 6;  // colour type: RGBA
            WriteChunk(outMs, "IHDR", ihdr);
            WriteChunk(outMs, "IDAT", compressed);
            WriteChunk(outMs, "IEND", new byte[0]);
            return outMs.ToArray();
        }

        static void PutBigEndian(byte[] d, int o, int v)
        {
            d[o] = (byte)(v >> 24); d[o + 1] = (byte)(v >> 16); d[o + 2] = (byte)(v >> 8); d[o + 3] = (byte)v;
        }

        static void WriteChunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            PutBigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head, 0, 8);
            s.Write(data, 0, data.Length);
            uint crc = 0xFFFFFFFFu;
            crc = Crc(crc, head, 4, 4);
            crc = Crc(crc, data, 0, data.Length);
            crc ^= 0xFFFFFFFFu;
            var tail = new byte[4];
            PutBigEndian(tail, 0, (int)crc);
            s.Write(tail, 0, 4);
        }

        static uint Crc(uint crc, byte[] d, int offset, int count)
        {
            if (s_CrcTable == null)
            {
                var table = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    table[n] = c;
                }
                s_CrcTable = table;
            }
            for (int i = offset; i < offset + count; i++) crc = s_CrcTable[(crc ^ d[i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }
    }
}
