// Stand-in for Unity (UnityEngine): Texture, Texture2D (pixels kept in memory; PNG and JPEG read and written through the Stb packages) and RenderTexture. Unity is not on these machines; see README.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7
    }

    public enum TextureWrapMode
    {
        Repeat,
        Clamp
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public class Texture : Object
    {
        protected Color[] pixels;

        public virtual int width { get; protected set; }
        public virtual int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

        protected void Allocate(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        internal Color[] Pixels => pixels;
    }

    public sealed class Texture2D : Texture
    {
        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        /// <summary>
        /// The mipChain flag is ignored and only one level of pixels is kept, while Unity allocates
        /// a full mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            format = textureFormat;
            Allocate(width, height);
        }

        public TextureFormat format { get; private set; }

        public Color GetPixel(int x, int y)
        {
            x = Wrap(x, width);
            y = Wrap(y, height);
            return pixels[y * width + x];
        }

        private int Wrap(int v, int size)
        {
            if (wrapMode == TextureWrapMode.Repeat)
            {
                return ((v % size) + size) % size;
            }
            return Math.Clamp(v, 0, size - 1);
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color GetPixelBilinear(float u, float v)
        {
            float x = u * width - 0.5f;
            float y = v * height - 0.5f;
            int x0 = (int)MathF.Floor(x);
            int y0 = (int)MathF.Floor(y);
            float fx = x - x0;
            float fy = y - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), fx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), fx);
            return Color.Lerp(bottom, top, fy);
        }

        public Color[] GetPixels() => (Color[])pixels.Clone();
        /// <summary>
        /// Every mip level gives a copy of the full-size pixels, since no smaller levels are kept,
        /// unlike Unity, where a higher level returns the smaller mip.
        /// </summary>
        public Color[] GetPixels(int miplevel) => GetPixels();

        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, Math.Min(colors.Length, pixels.Length));
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);

        /// <summary>
        /// Does nothing here, because SetPixel and SetPixels already write the only copy of the
        /// pixels, while in Unity Apply is what uploads those changes to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        // Copies from RenderTexture.active (what the cameras rendered into it) to this texture.
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
        {
            RenderTexture rt = RenderTexture.active;
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x;
                    int sy = (int)source.y + y;
                    // With no active render texture, or outside its bounds, the pixel read is
                    // black, while Unity reads from the screen when RenderTexture.active is null.
                    Color c = rt != null && sx >= 0 && sy >= 0 && sx < rt.width && sy < rt.height ? rt.Pixels[sy * rt.width + sx] : Color.black;
                    SetPixel(destX + x, destY + y, c);
                }
            }
        }

        public void ReadPixels(Rect source, int destX, int destY) => ReadPixels(source, destX, destY, true);

        public bool LoadImage(byte[] data)
        {
            if (!ImageCodec.TryDecode(data, out int w, out int h, out Color[] decoded))
            {
                return false;
            }
            width = w;
            height = h;
            pixels = decoded;
            return true;
        }

        public byte[] EncodeToPNG() => ImageCodec.EncodePng(width, height, pixels, format != TextureFormat.RGB24);

        public byte[] EncodeToJPG() => EncodeToJPG(75);

        public byte[] EncodeToJPG(int quality) => ImageCodec.EncodeJpg(width, height, pixels, quality);
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.depth = depth;
            this.format = format;
            Allocate(width, height);
        }

        public RenderTexture(int width, int height, int depth)
            : this(width, height, depth, RenderTextureFormat.Default)
        {
        }

        public static RenderTexture active { get; set; }

        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public int antiAliasing { get; set; } = 1;

        public void Release()
        {
            Array.Clear(pixels);
        }

        internal void Clear(Color color)
        {
            Array.Fill(pixels, color);
        }
    }

    // Hands on to the StbImageSharp (read) and StbImageWriteSharp (write) packages.
    internal static class ImageCodec
    {
        private static byte ToByte(float v) => (byte)MathF.Round(Mathf.Clamp01(v) * 255f);

        // Unity's pixel rows run bottom-up, image files top-down.
        private static byte[] ToRows(int width, int height, Color[] pixels)
        {
            var data = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    Color c = pixels[(height - 1 - y) * width + x];
                    int o = (y * width + x) * 4;
                    data[o] = ToByte(c.r);
                    data[o + 1] = ToByte(c.g);
                    data[o + 2] = ToByte(c.b);
                    data[o + 3] = ToByte(c.a);
                }
            }
            return data;
        }

        public static byte[] EncodePng(int width, int height, Color[] pixels, bool alpha)
        {
            var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WritePng(ToRows(width, height, pixels), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream);
            return stream.ToArray();
        }

        public static byte[] EncodeJpg(int width, int height, Color[] pixels, int quality)
        {
            var stream = new MemoryStream();
            new StbImageWriteSharp.ImageWriter().WriteJpg(ToRows(width, height, pixels), width, height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, stream, quality);
            return stream.ToArray();
        }

        public static bool TryDecode(byte[] data, out int width, out int height, out Color[] pixels)
        {
            width = height = 0;
            pixels = null;
            StbImageSharp.ImageResult image;
            try
            {
                image = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
            }
            catch (Exception)
            {
                return false;
            }
            width = image.Width;
            height = image.Height;
            pixels = new Color[width * height];
            for (int y = 0; y < height; y++)
            {
                for (int x = 0; x < width; x++)
                {
                    int o = (y * width + x) * 4;
                    pixels[(height - 1 - y) * width + x] = new Color32(image.Data[o], image.Data[o + 1], image.Data[o + 2], image.Data[o + 3]);
                }
            }
            return true;
        }
    }
}
