// Stand-in for the Unity engine's textures and cameras: a Texture2D keeps its pixels (row 0 at the
// bottom) and encodes them as real PNG/JPG bytes; a camera renders nothing, so reading back its
// target texture gives blank (opaque black) pixels.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat { RGB24 = 3, RGBA32 = 4 }

    public class Texture2D : Texture
    {
        readonly Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// The format and mipChain are ignored, and pixels always keep alpha. In Unity an RGB24
        /// texture stores no alpha and mipChain builds mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixels(Color[] colors) => Array.Copy(colors, pixels, pixels.Length);
        /// <summary>
        /// Does nothing in this stub. Unity uploads pixel changes to the GPU, while reads and
        /// encoding here use the pixel array directly.
        /// </summary>
        public void Apply() { }

        public void ReadPixels(Rect source, int destX, int destY)
        {
            for (int y = destY; y < Math.Min(height, destY + (int)source.height); y++)
                for (int x = destX; x < Math.Min(width, destX + (int)source.width); x++)
                    pixels[y * width + x] = new Color(0, 0, 0, 1);
        }

        public byte[] EncodeToPNG() => Encode(ImageFormat.Png);
        public byte[] EncodeToJPG() => Encode(ImageFormat.Jpeg);

        byte[] Encode(ImageFormat format)
        {
            var bgra = new byte[width * height * 4];
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    Color32 c = pixels[(height - 1 - y) * width + x];
                    int i = (y * width + x) * 4;
                    bgra[i] = c.b; bgra[i + 1] = c.g; bgra[i + 2] = c.r; bgra[i + 3] = c.a;
                }
            using (var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            using (var stream = new MemoryStream())
            {
                var data = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, PixelFormat.Format32bppArgb);
                Marshal.Copy(bgra, 0, data.Scan0, bgra.Length);
                bitmap.UnlockBits(data);
                bitmap.Save(stream, format);
                return stream.ToArray();
            }
        }
    }

    public class RenderTexture : Texture
    {
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; }
        public static RenderTexture active { get; set; }
    }

    public sealed class Camera : Behaviour
    {
        public RenderTexture targetTexture { get; set; }
        // The first enabled camera on an active object tagged "MainCamera".
        public static Camera main => EngineHost.objects.Where(g => g.tag == "MainCamera" && g.activeInHierarchy)
            .SelectMany(g => g.GetComponents<Camera>()).FirstOrDefault(c => c.enabled);
    }
}
