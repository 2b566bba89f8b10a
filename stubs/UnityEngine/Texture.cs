// Stand-in for the engine's textures and sprites. Texture2D holds real pixels (bottom row first,
// as in the engine); EncodeToPNG and LoadImage write and read real PNG data. RenderTexture and
// ReadPixels give blank pixels, since nothing is drawn.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public class Texture : Object
    {
        public virtual int width { get; set; }

        public virtual int height { get; set; }

    }

    public class Texture2D : Texture
    {
        private Color32[] _pixels;
        private int _width;
        private int _height;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            _width = Math.Max(width, 1);
            _height = Math.Max(height, 1);
            _pixels = new Color32[_width * _height];
        }

        public override int width { get { return _width; } set { } }

        public override int height { get { return _height; } set { } }

        public static Texture2D whiteTexture { get { return Filled(Color.white); } }

        public static Texture2D blackTexture { get { return Filled(Color.black); } }

        private static Texture2D Filled(Color color)
        {
            var t = new Texture2D(4, 4);
            t.SetPixels(Enumerable.Repeat(color, 16).ToArray());
            return t;
        }

        public Color GetPixel(int x, int y)
        {
            x = Mathf.Clamp(x, 0, _width - 1);
            y = Mathf.Clamp(y, 0, _height - 1);
            return _pixels[y * _width + x];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < _width && y >= 0 && y < _height) _pixels[y * _width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            if (colors.Length != _pixels.Length) throw new ArgumentException("SetPixels needs one colour for each pixel of the texture.");
            for (int i = 0; i < colors.Length; i++) _pixels[i] = colors[i];
        }

        public void SetPixels32(Color32[] colors) { Array.Copy(colors, _pixels, Math.Min(colors.Length, _pixels.Length)); }

        public void Apply() { }

        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Copies from the active render target, which here is always blank.</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, Color.clear);
        }

        public byte[] EncodeToPNG() { return Png.Encode(_width, _height, _pixels); }

        public bool LoadImage(byte[] data)
        {
            if (!Png.TryDecode(data, out int w, out int h, out var pixels)) return false;
            _width = w;
            _height = h;
            _pixels = pixels;
            return true;
        }
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) : this(width, height, depth) { }

        public static RenderTexture active { get; set; }

        public void Release() { }

    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        public Rect rect { get; private set; }

        /// <summary>Where the sprite is in its texture; the whole texture when it is not packed.</summary>
        public Rect textureRect { get { return rect; } }

        /// <summary>The sliced border (left, bottom, right, top) in pixels.</summary>
        public Vector4 border { get; set; }

        public Vector2 pivot { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture, rect = rect, pivot = new Vector2(rect.width * pivot.x, rect.height * pivot.y), name = texture != null ? texture.name : "" };
        }
    }

    /// <summary>PNG with 8-bit samples: writes RGBA; reads grey, grey+alpha, RGB, RGBA and palette images.</summary>
    internal static class Png
    {
        private static readonly byte[] Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        internal static byte[] Encode(int width, int height, Color32[] pixels)
        {
            var raw = new byte[height * (1 + width * 4)];
            int o = 0;
            for (int y = height - 1; y >= 0; y--)
            {
                raw[o++] = 0;
                for (int x = 0; x < width; x++)
                {
                    var p = pixels[y * width + x];
                    raw[o++] = p.r; raw[o++] = p.g; raw[o++] = p.b; raw[o++] = p.a;
                }
            }
            using var ms = new MemoryStream();
            ms.Write(Signature);
            var header = new byte[13];
            WriteInt(header, 0, width);
            WriteInt(header, 4, height);
            header[8] = 8;
            header[9] = 6;
            WriteChunk(ms, "IHDR", header);
            using (var compressed = new MemoryStream())
            {
                using (var z = new ZLibStream(compressed, CompressionLevel.Optimal, true)) z.Write(raw);
                WriteChunk(ms, "IDAT", compressed.ToArray());
            }
            WriteChunk(ms, "IEND", new byte[0]);
            return ms.ToArray();
        }

        internal static bool TryDecode(byte[] data, out int width, out int height, out Color32[] pixels)
        {
            width = height = 0;
            pixels = null;
            if (data == null || data.Length < 8 || !data.Take(8).SequenceEqual(Signature)) return false;
            int pos = 8, bitDepth = 0, colorType = 0, interlace = 0;
            byte[] palette = null, alpha = null;
            var idat = new MemoryStream();
            while (pos + 8 <= data.Length)
            {
                int length = ReadInt(data, pos);
                string type = System.Text.Encoding.ASCII.GetString(data, pos + 4, 4);
                int start = pos + 8;
                if (start + length > data.Length) return false;
                switch (type)
                {
                    case "IHDR":
                        width = ReadInt(data, start);
                        height = ReadInt(data, start + 4);
                        bitDepth = data[start + 8];
                        colorType = data[start + 9];
                        interlace = data[start + 12];
                        break;
                    case "PLTE":
                        palette = data.Skip(start).Take(length).ToArray();
                        break;
                    case "tRNS":
                        alpha = data.Skip(start).Take(length).ToArray();
                        break;
                    case "IDAT":
                        idat.Write(data, start, length);
                        break;
                }
                pos = start + length + 4;
                if (type == "IEND") break;
            }
            if (bitDepth != 8 || interlace != 0 || width <= 0 || height <= 0) return false;
            int channels = colorType switch { 0 => 1, 2 => 3, 3 => 1, 4 => 2, 6 => 4, _ => 0 };
            if (channels == 0) return false;
            byte[] raw;
            try
            {
                idat.Position = 0;
                using var z = new ZLibStream(idat, CompressionMode.Decompress);
                using var outStream = new MemoryStream();
                z.CopyTo(outStream);
                raw = outStream.ToArray();
            }
            catch (InvalidDataException)
            {
                return false;
            }
            int stride = width * channels;
            if (raw.Length < height * (stride + 1)) return false;
            var previous = new byte[stride];
            var line = new byte[stride];
            pixels = new Color32[width * height];
            for (int row = 0; row < height; row++)
            {
                int filter = raw[row * (stride + 1)];
                Array.Copy(raw, row * (stride + 1) + 1, line, 0, stride);
                Unfilter(filter, line, previous, channels);
                int y = height - 1 - row;
                for (int x = 0; x < width; x++)
                {
                    int i = x * channels;
                    Color32 c;
                    switch (colorType)
                    {
                        case 0: c = new Color32(line[i], line[i], line[i], 255); break;
                        case 2: c = new Color32(line[i], line[i + 1], line[i + 2], 255); break;
                        case 3:
                            int e = line[i];
                            c = new Color32(palette[e * 3], palette[e * 3 + 1], palette[e * 3 + 2], alpha != null && e < alpha.Length ? alpha[e] : (byte)255);
                            break;
                        case 4: c = new Color32(line[i], line[i], line[i], line[i + 1]); break;
                        default: c = new Color32(line[i], line[i + 1], line[i + 2], line[i + 3]); break;
                    }
                    pixels[y * width + x] = c;
                }
                Array.Copy(line, previous, stride);
            }
            return true;
        }

        private static void Unfilter(int filter, byte[] line, byte[] previous, int bpp)
        {
            for (int i = 0; i < line.Length; i++)
            {
                int a = i >= bpp ? line[i - bpp] : 0;
                int b = previous[i];
                int c = i >= bpp ? previous[i - bpp] : 0;
                int add = filter switch
                {
                    1 => a,
                    2 => b,
                    3 => (a + b) / 2,
                    4 => Paeth(a, b, c),
                    _ => 0
                };
                line[i] = (byte)(line[i] + add);
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c, pa = Math.Abs(p - a), pb = Math.Abs(p - b), pc = Math.Abs(p - c);
            return pa <= pb && pa <= pc ? a : pb <= pc ? b : c;
        }

        private static void WriteChunk(Stream s, string type, byte[] body)
        {
            var length = new byte[4];
            WriteInt(length, 0, body.Length);
            s.Write(length);
            var typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            s.Write(typeBytes);
            s.Write(body);
            var crc = new byte[4];
            WriteInt(crc, 0, (int)Crc(typeBytes.Concat(body)));
            s.Write(crc);
        }

        private static uint Crc(System.Collections.Generic.IEnumerable<byte> bytes)
        {
            uint crc = 0xFFFFFFFF;
            foreach (var b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            return crc ^ 0xFFFFFFFF;
        }

        private static void WriteInt(byte[] b, int offset, int value)
        {
            b[offset] = (byte)(value >> 24);
            b[offset + 1] = (byte)(value >> 16);
            b[offset + 2] = (byte)(value >> 8);
            b[offset + 3] = (byte)value;
        }

        private static int ReadInt(byte[] b, int offset)
        {
            return (b[offset] << 24) | (b[offset + 1] << 16) | (b[offset + 2] << 8) | b[offset + 3];
        }
    }
}
