// Stand-in for the textures of Managed DirectX 1.1 (Microsoft.DirectX.Direct3D), which is
// Windows-only and served by no registry. Textures are real: an image file is read with
// System.Drawing and kept as 4 bytes a pixel in A8B8G8R8 memory order (R, G, B, A).
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Microsoft.DirectX.Direct3D;

namespace Microsoft.DirectX
{
    /// <summary>
    /// A locked texture level: InternalData points at the texture's own bytes until the unlock.
    /// </summary>
    public class GraphicsStream
    {
        readonly IntPtr data;

        internal GraphicsStream(IntPtr data)
        {
            this.data = data;
        }

        public IntPtr InternalData
        {
            get { return data; }
        }
    }
}

namespace Microsoft.DirectX.Direct3D
{
    public enum Format { A8B8G8R8 }
    public enum Usage { None }
    public enum Pool { Managed }
    public enum Filter { None, Linear }
    public enum LockFlags { }

    public struct SurfaceDescription
    {
        public int Width;
        public int Height;
    }

    public class Texture
    {
        readonly byte[] bits;
        readonly int width;
        readonly int height;
        GCHandle locked;

        internal Texture(byte[] bits, int width, int height)
        {
            this.bits = bits;
            this.width = width;
            this.height = height;
        }

        public SurfaceDescription GetLevelDescription(int level)
        {
            SurfaceDescription s = new SurfaceDescription();
            s.Width = width;
            s.Height = height;
            return s;
        }

        /// <summary>
        /// Pins the bytes so that writes through the stream stay in the texture.
        /// </summary>
        public GraphicsStream LockRectangle(int level, LockFlags flags, out int pitch)
        {
            pitch = width * 4;
            locked = GCHandle.Alloc(bits, GCHandleType.Pinned);
            return new GraphicsStream(locked.AddrOfPinnedObject());
        }

        public void UnlockRectangle(int level)
        {
            locked.Free();
        }
    }

    public static class TextureLoader
    {
        /// <summary>
        /// Loads an image file, scaled to width by height unless they are 0 (the file's own size).
        /// Throws when the file can't be read.
        /// </summary>
        public static Texture FromFile(Device device, string srcFile, int width, int height, int mipLevels,
            Usage usage, Format format, Pool pool, Filter filter, Filter mipFilter, int colorKey)
        {
            using (Bitmap file = new Bitmap(srcFile))
            using (Bitmap bmp = new Bitmap(file, width == 0 ? file.Width : width, height == 0 ? file.Height : height))
            {
                BitmapData data = bmp.LockBits(new System.Drawing.Rectangle(0, 0, bmp.Width, bmp.Height),
                    ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                byte[] bits = new byte[bmp.Width * bmp.Height * 4];
                for (int y = 0; y < bmp.Height; y++)
                    Marshal.Copy(data.Scan0 + y * data.Stride, bits, y * bmp.Width * 4, bmp.Width * 4);
                bmp.UnlockBits(data);
                // GDI+ keeps B, G, R, A: swap blue and red.
                for (int i = 0; i < bits.Length; i += 4)
                {
                    byte b = bits[i];
                    bits[i] = bits[i + 2];
                    bits[i + 2] = b;
                }
                return new Texture(bits, bmp.Width, bmp.Height);
            }
        }
    }
}
