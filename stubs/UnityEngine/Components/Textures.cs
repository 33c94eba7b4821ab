// Stand-in for UnityEngine.Texture, Texture2D, RenderTexture and Sprite (Unity engine images). Pixels are kept in memory
// (GetPixel(s)/SetPixel(s)/Apply); EncodeToPNG writes a real PNG and LoadImage reads 8-bit PNGs. Nothing is uploaded to a
// GPU; a render texture holds the pixels blitted into it (cameras draw nothing).
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public class Texture : Object
    {
        internal int m_Width, m_Height;
        internal Color[] m_Pixels;

        public virtual int width { get { return m_Width; } set { m_Width = value; } }
        public virtual int height { get { return m_Height; } set { m_Height = value; } }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; }

        internal Color[] Pixels
        {
            get
            {
                int n = Math.Max(0, m_Width * m_Height);
                if (m_Pixels == null || m_Pixels.Length != n) m_Pixels = new Color[n];
                return m_Pixels;
            }
        }

        internal override Object CloneAsset()
        {
            var c = (Texture)base.CloneAsset();
            if (m_Pixels != null) c.m_Pixels = (Color[])m_Pixels.Clone();
            return c;
        }
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat format, bool mipmap) { m_Width = width; m_Height = height; name = ""; }

        int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat) { v %= size; return v < 0 ? v + size : v; }
            return v < 0 ? 0 : (v >= size ? size - 1 : v);
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Width <= 0 || m_Height <= 0) return Color.clear;
            return Pixels[Wrap(y, m_Height) * m_Width + Wrap(x, m_Width)];
        }
        public void SetPixel(int x, int y, Color color)
        {
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height) return;
            Pixels[y * m_Width + x] = color;
        }
        public Color[] GetPixels() { return (Color[])Pixels.Clone(); }
        public void SetPixels(Color[] colors)
        {
            var p = Pixels;
            if (colors == null || colors.Length < p.Length) throw new ArgumentException("Array size must be at least width*height");
            Array.Copy(colors, p, p.Length);
        }
        public void Apply() { }

        // Copies from RenderTexture.active (what was blitted into it; cameras draw nothing).
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            for (int j = 0; j < (int)source.height; j++)
                for (int i = 0; i < (int)source.width; i++)
                {
                    int sx = (int)source.x + i, sy = (int)source.y + j;
                    // With no active render texture every pixel read is black here; Unity reads
                    // from the screen's back buffer in that case.
                    Color c = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? rt.Pixels[sy * rt.width + sx] : Color.black;
                    SetPixel(destX + i, destY + j, c);
                }
        }

        public byte[] EncodeToPNG() { return Png.Encode(this); }
        /// <summary>
        /// Only PNG data is accepted here (see Png.Decode); Unity's LoadImage also reads JPG data.
        /// </summary>
        public bool LoadImage(byte[] data)
        {
            int w, h; Color[] px;
            if (!Png.Decode(data, out w, out h, out px)) return false;
            m_Width = w; m_Height = h; m_Pixels = px;
            return true;
        }
    }

    public class RenderTexture : Texture
    {
        RenderTexture(int width, int height) { m_Width = width; m_Height = height; name = ""; }

        public static RenderTexture active { get; set; }
        /// <summary>
        /// Every call makes a new texture here; Unity may hand back a pooled one released earlier
        /// with ReleaseTemporary.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) { return new RenderTexture(width, height); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format) { return new RenderTexture(width, height); }
        public static RenderTexture GetTemporary(int width, int height, int depthBuffer, RenderTextureFormat format, RenderTextureReadWrite readWrite) { return new RenderTexture(width, height); }
        public static void ReleaseTemporary(RenderTexture temp) { if (temp != null) temp.m_Pixels = null; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 pivot { get; private set; }

        // pivot is given normalised (0..1 of the rect); Sprite.pivot reports it in pixels, as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            if (texture == null) return null;
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), name = texture.name };
        }
    }

    // Minimal PNG codec: writes 8-bit RGBA; reads 8-bit greyscale, grey+alpha, RGB, RGBA and palette images, non-interlaced.
    static class Png
    {
        static readonly byte[] Sig = { 137, 80, 78, 71, 13, 10, 26, 10 };
        static uint[] crcTable;

        static uint Crc(byte[] data, int off, int len, uint crc)
        {
            if (crcTable == null)
            {
                var t = new uint[256];
                for (uint n = 0; n < 256; n++)
                {
                    uint c = n;
                    for (int k = 0; k < 8; k++) c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                    t[n] = c;
                }
                crcTable = t;
            }
            for (int i = 0; i < len; i++) crc = crcTable[(crc ^ data[off + i]) & 0xFF] ^ (crc >> 8);
            return crc;
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var buf = new byte[4 + data.Length];
            for (int i = 0; i < 4; i++) buf[i] = (byte)type[i];
            Array.Copy(data, 0, buf, 4, data.Length);
            WriteBE(s, (uint)data.Length);
            s.Write(buf, 0, buf.Length);
            WriteBE(s, Crc(buf, 0, buf.Length, 0xFFFFFFFFu) ^ 0xFFFFFFFFu);
        }
        static void WriteBE(Stream s, uint v) { s.WriteByte((byte)(v >> 24)); s.WriteByte((byte)(v >> 16)); s.WriteByte((byte)(v >> 8)); s.WriteByte((byte)v); }
        static uint ReadBE(byte[] b, int o) { return (uint)(b[o] << 24 | b[o + 1] << 16 | b[o + 2] << 8 | b[o + 3]); }

        static byte[] Zlib(byte[] raw)
        {
            var ms = new MemoryStream();
            ms.WriteByte(0x78); ms.WriteByte(0x9C);
            using (var d = new DeflateStream(ms, CompressionMode.Compress, true)) d.Write(raw, 0, raw.Length);
            uint a = 1, b = 0;
            foreach (byte x in raw) { a = (a + x) % 65521; b = (b + a) % 65521; }
            WriteBE(ms, b << 16 | a);
            return ms.ToArray();
        }

        public static byte[] Encode(Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var raw = new byte[(w * 4 + 1) * h];
            var px = tex.Pixels;
            int o = 0;
            for (int y = h - 1; y >= 0; y--) // PNG rows run top to bottom; Unity's row 0 is the bottom
            {
                raw[o++] = 0;
                for (int x = 0; x < w; x++)
                {
                    Color32 c = px[y * w + x];
                    raw[o++] = c.r; raw[o++] = c.g; raw[o++] = c.b; raw[o++] = c.a;
                }
            }
            var ms = new MemoryStream();
            ms.Write(Sig, 0, Sig.Length);
            var ihdr = new MemoryStream();
            WriteBE(ihdr, (uint)w); WriteBE(ihdr, (uint)h);
            ihdr.WriteByte(8); ihdr.WriteByte(6); ihdr.WriteByte(0); ihdr.WriteByte(0); ihdr.WriteByte(0);
            Chunk(ms, "IHDR", ihdr.ToArray());
            Chunk(ms, "IDAT", Zlib(raw));
            Chunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        public static bool Decode(byte[] data, out int w, out int h, out Color[] pixels)
        {
            w = h = 0; pixels = null;
            if (data == null || data.Length < 8) return false;
            for (int i = 0; i < 8; i++) if (data[i] != Sig[i]) return false;
            int pos = 8, depth = 0, colorType = 0, interlace = 0;
            var idat = new MemoryStream();
            byte[] palette = null, trns = null;
            while (pos + 8 <= data.Length)
            {
                int len = (int)ReadBE(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int body = pos + 8;
                if (len < 0 || body + len > data.Length) return false;
                if (type == "IHDR")
                {
                    w = (int)ReadBE(data, body); h = (int)ReadBE(data, body + 4);
                    depth = data[body + 8]; colorType = data[body + 9]; interlace = data[body + 12];
                }
                else if (type == "PLTE") { palette = new byte[len]; Array.Copy(data, body, palette, 0, len); }
                else if (type == "tRNS") { trns = new byte[len]; Array.Copy(data, body, trns, 0, len); }
                else if (type == "IDAT") idat.Write(data, body, len);
                else if (type == "IEND") break;
                pos = body + len + 4;
            }
            if (w <= 0 || h <= 0 || depth != 8 || interlace != 0) return false;
            int channels;
            switch (colorType) { case 0: channels = 1; break; case 2: channels = 3; break; case 3: channels = 1; break; case 4: channels = 2; break; case 6: channels = 4; break; default: return false; }
            if (colorType == 3 && palette == null) return false;
            byte[] comp = idat.ToArray();
            if (comp.Length < 2) return false;
            int stride = w * channels;
            var raw = new byte[(stride + 1) * h];
            using (var d = new DeflateStream(new MemoryStream(comp, 2, comp.Length - 2), CompressionMode.Decompress))
            {
                int got = 0, n;
                while (got < raw.Length && (n = d.Read(raw, got, raw.Length - got)) > 0) got += n;
                if (got < raw.Length) return false;
            }
            var cur = new byte[stride];
            var prev = new byte[stride];
            pixels = new Color[w * h];
            for (int row = 0; row < h; row++)
            {
                int f = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, cur, 0, stride);
                for (int i = 0; i < stride; i++)
                {
                    int a = i >= channels ? cur[i - channels] : 0, b = prev[i], c = i >= channels ? prev[i - channels] : 0;
                    int p;
                    switch (f)
                    {
                        case 0: p = 0; break;
                        case 1: p = a; break;
                        case 2: p = b; break;
                        case 3: p = (a + b) >> 1; break;
                        case 4:
                            int pp = a + b - c, pa = Math.Abs(pp - a), pb = Math.Abs(pp - b), pc = Math.Abs(pp - c);
                            p = pa <= pb && pa <= pc ? a : (pb <= pc ? b : c);
                            break;
                        default: pixels = null; return false;
                    }
                    cur[i] = (byte)(cur[i] + p);
                }
                int y = h - 1 - row;
                for (int x = 0; x < w; x++)
                {
                    int o = x * channels;
                    Color32 col;
                    switch (colorType)
                    {
                        case 0: col = new Color32(cur[o], cur[o], cur[o], 255); break;
                        case 2: col = new Color32(cur[o], cur[o + 1], cur[o + 2], 255); break;
                        case 3:
                            int idx = cur[o];
                            col = idx * 3 + 2 < palette.Length ? new Color32(palette[idx * 3], palette[idx * 3 + 1], palette[idx * 3 + 2], trns != null && idx < trns.Length ? trns[idx] : (byte)255) : new Color32(0, 0, 0, 255);
                            break;
                        case 4: col = new Color32(cur[o], cur[o], cur[o], cur[o + 1]); break;
                        default: col = new Color32(cur[o], cur[o + 1], cur[o + 2], cur[o + 3]); break;
                    }
                    pixels[y * w + x] = col;
                }
                var t = prev; prev = cur; cur = t;
            }
            return true;
        }
    }
}
