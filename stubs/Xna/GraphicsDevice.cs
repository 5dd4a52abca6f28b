// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Graphics.GraphicsDevice): render targets are System.Drawing bitmaps.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace Microsoft.Xna.Framework.Graphics
{
    public abstract class GraphicsResource : IDisposable
    {
        public GraphicsDevice GraphicsDevice { get; internal set; }
        public string Name { get; set; }
        public object Tag { get; set; }
        public bool IsDisposed { get; private set; }
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing) { IsDisposed = true; }
    }

    public struct Viewport
    {
        public int X, Y, Width, Height;
        public float MinDepth, MaxDepth;
        public Viewport(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; MinDepth = 0f; MaxDepth = 1f; }
        public Rectangle Bounds { get { return new Rectangle(X, Y, Width, Height); } }
        public float AspectRatio { get { return Height == 0 ? 0f : (float)Width / Height; } }
    }

    public class PresentationParameters
    {
        public int BackBufferWidth { get; set; }
        public int BackBufferHeight { get; set; }
        public bool IsFullScreen { get; set; }
        public IntPtr DeviceWindowHandle { get; set; }
    }

    public class DisplayMode
    {
        public int Width { get; internal set; }
        public int Height { get; internal set; }
    }

    public class GraphicsAdapter
    {
        public static GraphicsAdapter DefaultAdapter { get; } = new GraphicsAdapter();
        public DisplayMode CurrentDisplayMode
        {
            get { var b = Screen.PrimaryScreen.Bounds; return new DisplayMode { Width = b.Width, Height = b.Height }; }
        }
    }

    public class SamplerStateCollection
    {
        private readonly SamplerState[] states = new SamplerState[16];
        public SamplerState this[int index] { get { return states[index]; } set { states[index] = value; } }
    }

    public class TextureCollection
    {
        private readonly Texture[] textures = new Texture[16];
        public Texture this[int index] { get { return textures[index]; } set { textures[index] = value; } }
    }

    public class GraphicsDevice : IDisposable
    {
        private Texture2D backBuffer;
        private RenderTarget2D target;
        public PresentationParameters PresentationParameters { get; } = new PresentationParameters();
        public SamplerStateCollection SamplerStates { get; } = new SamplerStateCollection();
        public TextureCollection Textures { get; } = new TextureCollection();
        public BlendState BlendState { get; set; } = BlendState.Opaque;
        public DepthStencilState DepthStencilState { get; set; } = DepthStencilState.Default;
        public RasterizerState RasterizerState { get; set; } = RasterizerState.CullCounterClockwise;
        public IndexBuffer Indices { get; set; }
        public Viewport Viewport { get; set; }
        public bool IsDisposed { get; private set; }
        internal VertexBuffer vertexBuffer;

        internal GraphicsDevice(int width, int height) { Reset(width, height); }

        internal void Reset(int width, int height)
        {
            width = Math.Max(1, width); height = Math.Max(1, height);
            PresentationParameters.BackBufferWidth = width;
            PresentationParameters.BackBufferHeight = height;
            if (backBuffer == null || backBuffer.Width != width || backBuffer.Height != height)
            {
                if (backBuffer != null) backBuffer.Dispose();
                backBuffer = new Texture2D(this, width, height);
            }
            if (target == null) Viewport = new Viewport(0, 0, width, height);
        }

        internal Texture2D CurrentTarget { get { return target ?? backBuffer; } }

        public void SetRenderTarget(RenderTarget2D renderTarget)
        {
            target = renderTarget;
            Viewport = new Viewport(0, 0, CurrentTarget.Width, CurrentTarget.Height);
        }

        public void Clear(Color color)
        {
            Texture2D t = CurrentTarget;
            // The colour is taken as premultiplied and turned into straight alpha. So Clear(new
            // Color(255, 255, 255, 0)) leaves transparent black, and (128, 0, 0, 128) is stored as
            // (255, 0, 0, 128). XNA writes the given values unchanged.
            using (System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(t.Bitmap)) g.Clear(ToDrawing(color, true));
            t.Changed();
        }

        public void SetVertexBuffer(VertexBuffer buffer) { vertexBuffer = buffer; }

        // No shader runs in the stand-in, so primitive drawing leaves the target unchanged.
        public void DrawPrimitives(PrimitiveType primitiveType, int startVertex, int primitiveCount) { }
        public void DrawIndexedPrimitives(PrimitiveType primitiveType, int baseVertex, int minVertexIndex, int numVertices, int startIndex, int primitiveCount) { }

        internal void Present(Control window)
        {
            if (window == null || window.IsDisposed || !window.Visible) return;
            using (System.Drawing.Graphics g = window.CreateGraphics()) Blit(g, window.ClientSize);
        }

        internal void Blit(System.Drawing.Graphics g, Size size)
        {
            g.CompositingMode = CompositingMode.SourceCopy;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            if (size.Width == backBuffer.Width && size.Height == backBuffer.Height) g.DrawImageUnscaled(backBuffer.Bitmap, 0, 0);
            else g.DrawImage(backBuffer.Bitmap, new System.Drawing.Rectangle(0, 0, size.Width, size.Height));
        }

        // XNA colours are premultiplied under AlphaBlend; System.Drawing wants straight alpha.
        internal static System.Drawing.Color ToDrawing(Color c, bool premultiplied)
        {
            if (!premultiplied) return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
            if (c.A == 0) return System.Drawing.Color.FromArgb(0, 0, 0, 0);
            return System.Drawing.Color.FromArgb(c.A, Math.Min(255, c.R * 255 / c.A), Math.Min(255, c.G * 255 / c.A), Math.Min(255, c.B * 255 / c.A));
        }

        public void Dispose() { IsDisposed = true; if (backBuffer != null) backBuffer.Dispose(); }
    }
}
