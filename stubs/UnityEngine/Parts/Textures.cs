// Stand-in for the engine's textures and sprites: sizes and a CPU-side pixel buffer (bottom row
// first); EncodeToPNG writes a real PNG of those pixels.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3,
        RGBA32 = 4
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0
    }

    public class Texture : Object
    {
        private Color32[] mPixels;

        public int width { get; protected set; }
        public int height { get; protected set; }

        // Made on first use, so loaded art that is never read costs nothing.
        internal Color32[] Pixels
        {
            get
            {
                if (mPixels == null)
                {
                    mPixels = new Color32[width * height];
                }
                return mPixels;
            }
        }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }

        /// <summary>
        /// Depth and format are ignored in this stub, and the pixels are always Color32; Unity
        /// allocates a render target with that depth buffer and format.
        /// </summary>
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Texture2D : Texture
    {
        private readonly TextureFormat mFormat;

        /// <summary>
        /// mipChain is ignored here; Unity builds mipmap levels when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            mFormat = textureFormat;
        }

        // The size comes from the IHDR chunk; the pixels are not decoded.
        internal static Texture2D FromPng(byte[] bytes)
        {
            return new Texture2D(ReadBigEndian(bytes, 16), ReadBigEndian(bytes, 20), TextureFormat.RGBA32, false);
        }

        // Copies from RenderTexture.active; with none active there is no screen buffer to read.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            RenderTexture rt = RenderTexture.active;
            if (rt == null)
            {
                return;
            }
            for (int y = 0; y < (int)source.height; y++)
            {
                for (int x = 0; x < (int)source.width; x++)
                {
                    int sx = (int)source.x + x;
                    int sy = (int)source.y + y;
                    int dx = destX + x;
                    int dy = destY + y;
                    if (sx < rt.width && sy < rt.height && dx < width && dy < height)
                    {
                        Pixels[dy * width + dx] = rt.Pixels[sy * rt.width + sx];
                    }
                }
            }
        }

        // Uploads to the graphics card in the engine; the CPU copy is already current here.
        public void Apply()
        {
        }

        public byte[] EncodeToPNG()
        {
            bool alpha = mFormat != TextureFormat.RGB24;
            int channels = alpha ? 4 : 3;
            MemoryStream raw = new MemoryStream();
            for (int y = height - 1; y >= 0; y--)
            {
                raw.WriteByte(0);
                for (int x = 0; x < width; x++)
                {
                    Color32 c = Pixels[y * width + x];
                    raw.WriteByte(c.r);
                    raw.WriteByte(c.g);
                    raw.WriteByte(c.b);
                    if (alpha)
                    {
                        raw.WriteByte(c.a);
                    }
                }
            }
            MemoryStream packed = new MemoryStream();
            using (ZLibStream z = new ZLibStream(packed, CompressionLevel.Optimal, true))
            {
                raw.Position = 0;
                raw.CopyTo(z);
            }
            byte[] header = new byte[13];
            WriteBigEndian(header, 0, width);
            WriteBigEndian(header, 4, height);
            header[8] = 8;
            header[9] = (byte)(alpha ? 6 : 2);
            MemoryStream png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            WriteChunk(png, "IHDR", header);
            WriteChunk(png, "IDAT", packed.ToArray());
            WriteChunk(png, "IEND", new byte[0]);
            return png.ToArray();
        }

        private static void WriteChunk(Stream s, string type, byte[] data)
        {
            byte[] chunk = new byte[data.Length + 12];
            WriteBigEndian(chunk, 0, data.Length);
            for (int i = 0; i < 4; i++)
            {
                chunk[4 + i] = (byte)type[i];
            }
            Array.Copy(data, 0, chunk, 8, data.Length);
            WriteBigEndian(chunk, data.Length + 8, (int)Crc32(chunk, 4, data.Length + 4));
            s.Write(chunk, 0, chunk.Length);
        }

        private static uint Crc32(byte[] data, int start, int count)
        {
            uint crc = 0xFFFFFFFF;
            for (int i = start; i < start + count; i++)
            {
                crc ^= data[i];
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            return ~crc;
        }

        private static int ReadBigEndian(byte[] b, int at)
        {
            return (b[at] << 24) | (b[at + 1] << 16) | (b[at + 2] << 8) | b[at + 3];
        }

        private static void WriteBigEndian(byte[] b, int at, int value)
        {
            b[at] = (byte)(value >> 24);
            b[at + 1] = (byte)(value >> 16);
            b[at + 2] = (byte)(value >> 8);
            b[at + 3] = (byte)value;
        }
    }

    public class Sprite : Object
    {
        private Sprite()
        {
        }

        public Texture2D texture { get; private set; }

        internal static Sprite FromTexture(Texture2D tex)
        {
            return new Sprite { texture = tex, name = tex.name };
        }
    }
}
