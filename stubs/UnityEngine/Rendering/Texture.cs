// Stand-in for UnityEngine.Texture / Texture2D / RenderTexture / Sprite / ImageConversion / ScreenCapture (Unity engine): real pixel arrays and a real PNG encoder; image files are not decoded, nothing is rendered.
using System;
using System.Buffers.Binary;
using System.IO;
using System.IO.Compression;
using System.Text;
using Unity.Collections;

namespace UnityEngine
{
    public enum TextureFormat { RGB24 = 3, RGBA32 = 4, ARGB32 = 5 }
    public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

    public class Texture : Object
    {
        public virtual int width { get; set; }
        public virtual int height { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    // Pixels are stored bottom row first, like Unity.
    public sealed class Texture2D : Texture
    {
        Color32[] _pixels;
        Array _raw;

        public Texture2D() : this(2, 2) { } // blank placeholder
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain are ignored: every texel is kept as a Color32, whereas Unity
        /// honours the format, so RGB24 has no alpha there.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { this.width = width; this.height = height; }

        Color32[] Pixels => _pixels ??= new Color32[width * height];

        /// <summary>
        /// Empty, like the overload below: Unity uploads the pixels to the GPU here, and nothing
        /// here depends on it.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }

        public Color32[] GetPixels32() => (Color32[])Pixels.Clone();
        /// <summary>
        /// An array of the wrong length is cut or only partly written, where Unity rejects a pixel
        /// array whose length does not match the texture; SetPixels below does the same.
        /// </summary>
        public void SetPixels32(Color32[] colors) => Array.Copy(colors, Pixels, Math.Min(colors.Length, Pixels.Length));
        public void SetPixels(Color[] colors) { for (int i = 0; i < colors.Length && i < Pixels.Length; i++) Pixels[i] = colors[i]; }
        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            var res = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
                for (int i = 0; i < blockWidth; i++)
                    res[j * blockWidth + i] = Pixels[(y + j) * width + x + i];
            return res;
        }

        // Color32 data is the texture's own pixel array; other layouts get their own buffer, kept with the texture.
        public NativeArray<T> GetRawTextureData<T>() where T : struct
        {
            if (typeof(T) == typeof(Color32)) return new NativeArray<T>((T[])(object)Pixels);
            if (_raw is not T[] raw) _raw = raw = new T[width * height];
            return new NativeArray<T>(raw);
        }

        public void ReadPixels(Rect source, int destX, int destY) { } // nothing is rendered, so there is nothing to read back
    }

    public static class ImageConversion
    {
        // The file is not decoded: the texture keeps its size and blank pixels.
        public static bool LoadImage(this Texture2D tex, byte[] data) => true;

        /// <summary>
        /// Always writes 8-bit RGBA, even for textures made as RGB24, which Unity encodes without
        /// alpha.
        /// </summary>
        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            int w = tex.width, h = tex.height;
            var px = tex.GetPixels32();
            var idat = new MemoryStream();
            using (var z = new ZLibStream(idat, CompressionLevel.Fastest, true))
            {
                var row = new byte[1 + w * 4];
                for (int y = h - 1; y >= 0; y--)
                {
                    for (int x = 0; x < w; x++)
                    {
                        var c = px[y * w + x];
                        row[1 + x * 4] = c.r; row[2 + x * 4] = c.g; row[3 + x * 4] = c.b; row[4 + x * 4] = c.a;
                    }
                    z.Write(row);
                }
            }
            var ihdr = new byte[13];
            BinaryPrimitives.WriteInt32BigEndian(ihdr, w);
            BinaryPrimitives.WriteInt32BigEndian(ihdr.AsSpan(4), h);
            ihdr[8] = 8; ihdr[9] = 6; // 8 bits per channel, RGBA
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
            Chunk(png, "IHDR", ihdr);
            Chunk(png, "IDAT", idat.ToArray());
            Chunk(png, "IEND", Array.Empty<byte>());
            return png.ToArray();
        }

        static void Chunk(Stream s, string type, byte[] data)
        {
            var body = new byte[4 + data.Length];
            Encoding.ASCII.GetBytes(type, 0, 4, body, 0);
            data.CopyTo(body, 4);
            var n = new byte[4];
            BinaryPrimitives.WriteInt32BigEndian(n, data.Length);
            s.Write(n);
            s.Write(body);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in body) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
            BinaryPrimitives.WriteUInt32BigEndian(n, ~crc);
            s.Write(n);
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
        /// <summary>
        /// Each call makes a new texture and ReleaseTemporary does nothing, unlike Unity, which
        /// pools and reuses temporary textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height) => new RenderTexture(width, height, 0);
        public static void ReleaseTemporary(RenderTexture temp) { }
    }

    public sealed class Sprite : Object
    {
        Texture2D _texture;
        Rect? _rect;
        public Texture2D texture => _texture ??= new Texture2D();
        public Rect rect => _rect ?? new Rect(0, 0, texture.width, texture.height);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => new Sprite { _texture = texture, _rect = rect };
    }

    public static class ScreenCapture
    {
        public static Texture2D CaptureScreenshotAsTexture() => new Texture2D(Screen.width, Screen.height, TextureFormat.RGBA32, false); // nothing is drawn: blank
    }
}
