// Stand-in for the engine's textures and sprites. Texture2D holds real pixels (bottom row first,
// as in the engine); EncodeToPNG and LoadImage write and read real PNG data with BigGustave (a PNG
// file's rows go top first). RenderTexture and ReadPixels give blank pixels, since nothing is drawn.
using System;
using System.Linq;
using BigGustave;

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

        public byte[] EncodeToPNG()
        {
            var png = PngBuilder.Create(_width, _height, true);
            for (int y = 0; y < _height; y++)
                for (int x = 0; x < _width; x++)
                {
                    var p = _pixels[y * _width + x];
                    png.SetPixel(new Pixel(p.r, p.g, p.b, p.a, false), x, _height - 1 - y);
                }
            return png.Save();
        }

        /// <summary>Reads a PNG file, taking its size; false, with the texture unchanged, for data that is not one.</summary>
        public bool LoadImage(byte[] data)
        {
            Png png;
            try
            {
                png = Png.Open(data);
            }
            catch (Exception)
            {
                return false;
            }
            var pixels = new Color32[png.Width * png.Height];
            for (int y = 0; y < png.Height; y++)
                for (int x = 0; x < png.Width; x++)
                {
                    var p = png.GetPixel(x, png.Height - 1 - y);
                    pixels[y * png.Width + x] = new Color32(p.R, p.G, p.B, p.A);
                }
            _width = png.Width;
            _height = png.Height;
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
}
