// Stand-in for UnityEngine.Texture, Texture2D and Sprite: sizes, pixels and settings; LoadImage reads the real size
// of PNG and JPEG bytes (and the pixels of 8-bit PNGs), EncodeToPNG writes a real PNG. Nothing is uploaded or drawn.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5, DXT1 = 10, DXT5 = 12 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public int anisoLevel { get; set; } = 1;
        public float mipMapBias { get; set; }
        public Vector2 texelSize { get { return new Vector2(1f / width, 1f / height); } }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        static Texture2D white;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            Reinitialize(width, height);
            format = textureFormat;
        }

        public TextureFormat format { get; private set; }

        public static Texture2D whiteTexture
        {
            get
            {
                if (!white) { white = new Texture2D(4, 4, TextureFormat.RGBA32, false) { name = "UnityWhite" }; white.SetPixels(Enumerable.Repeat(Color.white, 16).ToArray()); }
                return white;
            }
        }

        void Reinitialize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color32[w * h];
        }
        public void SetPixels(Color[] colors)
        {
            if (colors.Length != pixels.Length) throw new ArgumentException("Texture2D.SetPixels: size of data to be filled was larger than the size of the texture");
            for (int i = 0; i < colors.Length; i++) pixels[i] = colors[i];
        }
        // Nothing is uploaded: the pixels are already where they are read from.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }
        public void Compress(bool highQuality) { format = format == TextureFormat.RGB24 ? TextureFormat.DXT1 : TextureFormat.DXT5; }

        // Replaces size and pixels with those of PNG or JPEG data; false when the data is neither.
        public bool LoadImage(byte[] data)
        {
            var png = Png.Read(data);
            if (png != null) { Reinitialize(png.Item1, png.Item2); if (png.Item3 != null) pixels = png.Item3; }
            else
            {
                var size = JpegSize(data);
                if (size == null) { Reinitialize(8, 8); return false; }
                Reinitialize(size.Item1, size.Item2);
            }
            format = TextureFormat.RGBA32;
            return true;
        }

        public byte[] EncodeToPNG() { return Png.Write(width, height, pixels); }

        static Tuple<int, int> JpegSize(byte[] d)
        {
            if (d == null || d.Length < 4 || d[0] != 0xFF || d[1] != 0xD8) return null;
            for (int i = 2; i + 9 < d.Length;)
            {
                if (d[i] != 0xFF) { i++; continue; }
                int marker = d[i + 1];
                if (marker == 0xFF) { i++; continue; }
                if (marker == 0xD8 || marker == 0x01 || marker >= 0xD0 && marker <= 0xD7) { i += 2; continue; }
                if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    return Tuple.Create(d[i + 7] << 8 | d[i + 8], d[i + 5] << 8 | d[i + 6]);
                i += 2 + (d[i + 2] << 8 | d[i + 3]);
            }
            return null;
        }

        // PNG: rows run top to bottom, Unity's pixels bottom to top.
        static class Png
        {
            static readonly byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

            public static Tuple<int, int, Color32[]> Read(byte[] d)
            {
                if (d == null || d.Length < 33 || !d.Take(8).SequenceEqual(signature)) return null;
                int w = BE(d, 16), h = BE(d, 20), depth = d[24], type = d[25], interlace = d[28];
                var idat = new MemoryStream();
                byte[] palette = null, alpha = null;
                for (int i = 8; i + 8 <= d.Length;)
                {
                    int len = BE(d, i);
                    string kind = System.Text.Encoding.ASCII.GetString(d, i + 4, 4);
                    if (kind == "IDAT") idat.Write(d, i + 8, len);
                    if (kind == "PLTE") palette = d.Skip(i + 8).Take(len).ToArray();
                    if (kind == "tRNS") alpha = d.Skip(i + 8).Take(len).ToArray();
                    if (kind == "IEND") break;
                    i += 12 + len;
                }
                int channels = type == 0 ? 1 : type == 2 ? 3 : type == 3 ? 1 : type == 4 ? 2 : 4;
                if (depth != 8 || interlace != 0) return Tuple.Create(w, h, (Color32[])null);
                var raw = new MemoryStream();
                idat.Position = 0;
                using (var z = new ZLibStream(idat, CompressionMode.Decompress)) z.CopyTo(raw);
                byte[] data = raw.ToArray();
                int stride = w * channels;
                var prev = new byte[stride];
                var result = new Color32[w * h];
                for (int y = 0; y < h; y++)
                {
                    int filter = data[y * (stride + 1)];
                    var row = new byte[stride];
                    Array.Copy(data, y * (stride + 1) + 1, row, 0, stride);
                    for (int x = 0; x < stride; x++)
                    {
                        int a = x >= channels ? row[x - channels] : 0, b = prev[x], c = x >= channels ? prev[x - channels] : 0;
                        int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
                        int add = filter == 1 ? a : filter == 2 ? b : filter == 3 ? (a + b) / 2 : filter == 4 ? (pa <= pb && pa <= pc ? a : pb <= pc ? b : c) : 0;
                        row[x] = (byte)(row[x] + add);
                    }
                    for (int x = 0; x < w; x++)
                    {
                        int o = x * channels;
                        Color32 px;
                        if (type == 3) { int k = row[o]; px = new Color32(palette[k * 3], palette[k * 3 + 1], palette[k * 3 + 2], alpha != null && k < alpha.Length ? alpha[k] : (byte)255); }
                        else if (channels <= 2) px = new Color32(row[o], row[o], row[o], channels == 2 ? row[o + 1] : (byte)255);
                        else px = new Color32(row[o], row[o + 1], row[o + 2], channels == 4 ? row[o + 3] : (byte)255);
                        result[(h - 1 - y) * w + x] = px;
                    }
                    prev = row;
                }
                return Tuple.Create(w, h, result);
            }

            public static byte[] Write(int w, int h, Color32[] pixels)
            {
                var raw = new MemoryStream();
                for (int y = h - 1; y >= 0; y--)
                {
                    raw.WriteByte(0);
                    for (int x = 0; x < w; x++) { var p = pixels[y * w + x]; raw.Write(new[] { p.r, p.g, p.b, p.a }, 0, 4); }
                }
                var packed = new MemoryStream();
                using (var z = new ZLibStream(packed, CompressionLevel.Optimal, true)) { raw.Position = 0; raw.CopyTo(z); }
                var file = new MemoryStream();
                file.Write(signature, 0, 8);
                var header = new byte[13];
                Put(header, 0, w); Put(header, 4, h); header[8] = 8; header[9] = 6;
                Chunk(file, "IHDR", header);
                Chunk(file, "IDAT", packed.ToArray());
                Chunk(file, "IEND", new byte[0]);
                return file.ToArray();
            }

            static int BE(byte[] d, int i) { return d[i] << 24 | d[i + 1] << 16 | d[i + 2] << 8 | d[i + 3]; }
            static void Put(byte[] d, int i, int v) { d[i] = (byte)(v >> 24); d[i + 1] = (byte)(v >> 16); d[i + 2] = (byte)(v >> 8); d[i + 3] = (byte)v; }

            static void Chunk(Stream s, string kind, byte[] data)
            {
                var head = new byte[8];
                Put(head, 0, data.Length);
                var k = System.Text.Encoding.ASCII.GetBytes(kind);
                Array.Copy(k, 0, head, 4, 4);
                s.Write(head, 0, 8);
                s.Write(data, 0, data.Length);
                uint crc = 0xFFFFFFFF;
                foreach (var b in k.Concat(data))
                {
                    crc ^= b;
                    for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
                }
                var tail = new byte[4];
                Put(tail, 0, (int)~crc);
                s.Write(tail, 0, 4);
            }
        }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Rect textureRect { get { return rect; } }
        public Vector2 textureRectOffset { get { return Vector2.zero; } }
        // Sprites made here are never packed into an atlas.
        public bool packed { get { return false; } }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) { return Create(texture, rect, pivot, 100f); }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null) throw new ArgumentNullException(nameof(texture));
            if (rect.xMax > texture.width || rect.yMax > texture.height || rect.x < 0 || rect.y < 0)
                throw new ArgumentException("Could not create sprite: the rect lies outside the texture");
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture.name };
        }
    }
}
