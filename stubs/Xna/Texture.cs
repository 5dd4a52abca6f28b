// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Graphics textures): pixels live in premultiplied System.Drawing bitmaps.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class Texture : GraphicsResource
    {
        public SurfaceFormat Format { get; protected set; }
    }

    public class Texture2D : Texture
    {
        internal Bitmap Bitmap;
        private int[] pixels; // cached 0xAARRGGBB premultiplied copy of Bitmap

        public Texture2D(GraphicsDevice graphicsDevice, int width, int height) : this(graphicsDevice, width, height, false, SurfaceFormat.Color) { }
        /// <summary>
        /// The mipMap argument is ignored, and pixels are always held as 32-bit premultiplied ARGB
        /// whatever format is given. XNA builds a mip chain when mipMap is true and allocates in
        /// the given format.
        /// </summary>
        public Texture2D(GraphicsDevice graphicsDevice, int width, int height, bool mipMap, SurfaceFormat format)
        {
            GraphicsDevice = graphicsDevice;
            Format = format;
            Bitmap = new Bitmap(width, height, PixelFormat.Format32bppPArgb);
            Width = width;
            Height = height;
        }
        internal Texture2D(GraphicsDevice graphicsDevice, Image source) : this(graphicsDevice, source.Width, source.Height)
        {
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(Bitmap))
            {
                g.CompositingMode = CompositingMode.SourceCopy;
                g.DrawImage(source, new System.Drawing.Rectangle(0, 0, source.Width, source.Height));
            }
        }

        public int Width { get; private set; }
        public int Height { get; private set; }
        public Rectangle Bounds { get { return new Rectangle(0, 0, Width, Height); } }

        /// <summary>
        /// The image is drawn into a premultiplied bitmap, so GetData returns premultiplied colours
        /// here. XNA 4.0 FromStream keeps the file's unpremultiplied values.
        /// </summary>
        public static Texture2D FromStream(GraphicsDevice graphicsDevice, Stream stream)
        {
            using (Image img = Image.FromStream(stream)) return new Texture2D(graphicsDevice, img);
        }

        public void SetData<T>(T[] data) where T : struct { SetData(data, 0, data.Length); }
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            Color[] colors = AsColors(data);
            int[] px = (int[])Pixels().Clone();
            for (int i = 0; i < elementCount && i < px.Length; i++)
            {
                uint v = colors[startIndex + i].PackedValue;
                px[i] = (int)((v & 0xFF00FF00u) | ((v >> 16) & 0xFFu) | ((v & 0xFFu) << 16));
            }
            WritePixels(Bitmap, px);
            pixels = px;
        }

        public void GetData<T>(T[] data) where T : struct { GetData(data, 0, data.Length); }
        public void GetData<T>(T[] data, int startIndex, int elementCount) where T : struct
        {
            Color[] colors = AsColors(data);
            int[] px = Pixels();
            for (int i = 0; i < elementCount && i < px.Length; i++)
            {
                uint v = (uint)px[i];
                colors[startIndex + i].PackedValue = (v & 0xFF00FF00u) | ((v >> 16) & 0xFFu) | ((v & 0xFFu) << 16);
            }
        }

        /// <summary>
        /// This stub throws for any element type other than Color. XNA accepts other structs whose
        /// size suits the texture format.
        /// </summary>
        private static Color[] AsColors<T>(T[] data)
        {
            Color[] colors = data as Color[];
            if (colors == null) throw new NotSupportedException("The stand-in Texture2D holds Color data only.");
            return colors;
        }

        public void SaveAsPng(Stream stream, int width, int height)
        {
            using (Bitmap b = new Bitmap(width, height, PixelFormat.Format32bppArgb))
            {
                using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(b))
                {
                    g.CompositingMode = CompositingMode.SourceCopy;
                    g.DrawImage(Bitmap, new System.Drawing.Rectangle(0, 0, width, height));
                }
                b.Save(stream, ImageFormat.Png);
            }
        }

        internal void Changed() { pixels = null; }

        internal int[] Pixels() { return pixels ?? (pixels = ReadPixels(Bitmap)); }

        internal static int[] ReadPixels(Bitmap b)
        {
            int[] px = new int[b.Width * b.Height];
            BitmapData bd = b.LockBits(new System.Drawing.Rectangle(0, 0, b.Width, b.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppPArgb);
            for (int y = 0; y < b.Height; y++) Marshal.Copy(bd.Scan0 + y * bd.Stride, px, y * b.Width, b.Width);
            b.UnlockBits(bd);
            return px;
        }

        internal static void WritePixels(Bitmap b, int[] px)
        {
            BitmapData bd = b.LockBits(new System.Drawing.Rectangle(0, 0, b.Width, b.Height), ImageLockMode.WriteOnly, PixelFormat.Format32bppPArgb);
            for (int y = 0; y < b.Height; y++) Marshal.Copy(px, y * b.Width, bd.Scan0 + y * bd.Stride, b.Width);
            b.UnlockBits(bd);
        }

        // Copies src out of this texture multiplied by a premultiplied tint (0..255 per channel).
        internal Bitmap Tinted(Rectangle src, int tr, int tg, int tb, int ta)
        {
            int[] px = Pixels(), outPx = new int[src.Width * src.Height];
            for (int y = 0; y < src.Height; y++)
            {
                int sy = src.Y + y;
                if (sy < 0 || sy >= Height) continue;
                for (int x = 0; x < src.Width; x++)
                {
                    int sx = src.X + x;
                    if (sx < 0 || sx >= Width) continue;
                    uint v = (uint)px[sy * Width + sx];
                    int a = (int)(v >> 24) * ta / 255;
                    int r = Math.Min(a, (int)((v >> 16) & 0xFF) * tr / 255);
                    int g = Math.Min(a, (int)((v >> 8) & 0xFF) * tg / 255);
                    int b = Math.Min(a, (int)(v & 0xFF) * tb / 255);
                    outPx[y * src.Width + x] = (a << 24) | (r << 16) | (g << 8) | b;
                }
            }
            Bitmap bmp = new Bitmap(src.Width, src.Height, PixelFormat.Format32bppPArgb);
            WritePixels(bmp, outPx);
            return bmp;
        }

        protected override void Dispose(bool disposing)
        {
            if (!IsDisposed && Bitmap != null) Bitmap.Dispose();
            base.Dispose(disposing);
        }
    }

    public class RenderTarget2D : Texture2D
    {
        public RenderTarget2D(GraphicsDevice graphicsDevice, int width, int height) : base(graphicsDevice, width, height) { }
    }
}
