// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Graphics.SpriteBatch): sprites and text drawn with System.Drawing.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Linq;
using System.Text;

namespace Microsoft.Xna.Framework.Graphics
{
    public class SpriteBatch : GraphicsResource
    {
        private class Item
        {
            public Texture2D Texture; public SpriteFont Font; public string Text;
            public Rectangle Source; public Color Tint; public Vector2 Position, Origin, Scale;
            public float Rotation, Depth; public SpriteEffects Effects;
        }

        private readonly List<Item> items = new List<Item>();
        private bool begun;
        private SpriteSortMode sortMode;
        private BlendState blendState;
        private SamplerState samplerState;

        public SpriteBatch(GraphicsDevice graphicsDevice)
        {
            if (graphicsDevice == null) throw new ArgumentNullException("graphicsDevice");
            GraphicsDevice = graphicsDevice;
        }

        public void Begin() { Begin(SpriteSortMode.Deferred, null, null, null, null, null); }
        public void Begin(SpriteSortMode sortMode, BlendState blendState) { Begin(sortMode, blendState, null, null, null, null); }
        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState)
        {
            Begin(sortMode, blendState, samplerState, depthStencilState, rasterizerState, null);
        }
        /// <summary>
        /// Only the sort mode, blend state and sampler state are kept; depthStencilState,
        /// rasterizerState and effect are ignored here, whereas XNA applies them to the device for
        /// the batch.
        /// </summary>
        public void Begin(SpriteSortMode sortMode, BlendState blendState, SamplerState samplerState, DepthStencilState depthStencilState, RasterizerState rasterizerState, Effect effect)
        {
            if (begun) throw new InvalidOperationException("End must be called before Begin can be called again.");
            begun = true;
            this.sortMode = sortMode;
            this.blendState = blendState ?? BlendState.AlphaBlend;
            this.samplerState = samplerState ?? SamplerState.LinearClamp;
        }

        public void Draw(Texture2D texture, Rectangle destinationRectangle, Color color) { Draw(texture, destinationRectangle, null, color); }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, destinationRectangle, sourceRectangle, color, 0f, Vector2.Zero, SpriteEffects.None, 0f);
        }
        public void Draw(Texture2D texture, Rectangle destinationRectangle, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, SpriteEffects effects, float layerDepth)
        {
            Rectangle src = sourceRectangle ?? Bounds(texture);
            Vector2 scale = new Vector2(src.Width == 0 ? 0f : (float)destinationRectangle.Width / src.Width, src.Height == 0 ? 0f : (float)destinationRectangle.Height / src.Height);
            Add(new Item { Texture = texture, Source = src, Tint = color, Position = new Vector2(destinationRectangle.X, destinationRectangle.Y), Origin = origin, Scale = scale, Rotation = rotation, Effects = effects, Depth = layerDepth });
        }
        public void Draw(Texture2D texture, Vector2 position, Color color) { Draw(texture, position, null, color); }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color)
        {
            Draw(texture, position, sourceRectangle, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
        }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            Draw(texture, position, sourceRectangle, color, rotation, origin, new Vector2(scale, scale), effects, layerDepth);
        }
        public void Draw(Texture2D texture, Vector2 position, Rectangle? sourceRectangle, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            Add(new Item { Texture = texture, Source = sourceRectangle ?? Bounds(texture), Tint = color, Position = position, Origin = origin, Scale = scale, Rotation = rotation, Effects = effects, Depth = layerDepth });
        }

        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color)
        {
            DrawString(spriteFont, text, position, color, 0f, Vector2.Zero, Vector2.One, SpriteEffects.None, 0f);
        }
        public void DrawString(SpriteFont spriteFont, StringBuilder text, Vector2 position, Color color) { DrawString(spriteFont, text.ToString(), position, color); }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, float scale, SpriteEffects effects, float layerDepth)
        {
            DrawString(spriteFont, text, position, color, rotation, origin, new Vector2(scale, scale), effects, layerDepth);
        }
        public void DrawString(SpriteFont spriteFont, string text, Vector2 position, Color color, float rotation, Vector2 origin, Vector2 scale, SpriteEffects effects, float layerDepth)
        {
            if (spriteFont == null) throw new ArgumentNullException("spriteFont");
            if (text == null) throw new ArgumentNullException("text");
            Add(new Item { Font = spriteFont, Text = text, Tint = color, Position = position, Origin = origin, Scale = scale, Rotation = rotation, Effects = effects, Depth = layerDepth });
        }

        private static Rectangle Bounds(Texture2D texture)
        {
            if (texture == null) throw new ArgumentNullException("texture");
            return texture.Bounds;
        }

        private void Add(Item item)
        {
            if (!begun) throw new InvalidOperationException("Begin must be called successfully before a Draw can be called.");
            if (item.Font == null && item.Texture == null) throw new ArgumentNullException("texture");
            items.Add(item);
            if (sortMode == SpriteSortMode.Immediate) Flush();
        }

        public void End()
        {
            if (!begun) throw new InvalidOperationException("Begin must be called before End can be called.");
            Flush();
            begun = false;
        }

        private void Flush()
        {
            if (items.Count == 0) return;
            IEnumerable<Item> ordered = items;
            // Texture mode groups items by the texture's hash code; OrderBy is stable, so items
            // sharing a key, including every text item at key 0, keep their call order.
            if (sortMode == SpriteSortMode.BackToFront) ordered = items.OrderByDescending(i => i.Depth);
            else if (sortMode == SpriteSortMode.FrontToBack) ordered = items.OrderBy(i => i.Depth);
            else if (sortMode == SpriteSortMode.Texture) ordered = items.OrderBy(i => i.Texture == null ? 0 : i.Texture.GetHashCode());
            List<Item> list = ordered.ToList();
            items.Clear();
            Texture2D target = GraphicsDevice.CurrentTarget;
            if (blendState == BlendState.Additive) { FlushAdditive(list, target); return; }
            using (System.Drawing.Graphics g = Graphics(target.Bitmap)) foreach (Item item in list) DrawItem(g, item, 0, 0);
            target.Changed();
        }

        private System.Drawing.Graphics Graphics(Bitmap bitmap)
        {
            System.Drawing.Graphics g = System.Drawing.Graphics.FromImage(bitmap);
            g.CompositingMode = blendState == BlendState.Opaque ? CompositingMode.SourceCopy : CompositingMode.SourceOver;
            // Only the sampler's filter is used: Anisotropic falls back to bilinear, and wrap or
            // clamp addressing is not applied as it is in XNA.
            g.InterpolationMode = samplerState.Filter == TextureFilter.Point ? InterpolationMode.NearestNeighbor : InterpolationMode.Bilinear;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.TextRenderingHint = TextRenderingHint.AntiAlias;
            return g;
        }

        private void DrawItem(System.Drawing.Graphics g, Item item, int ox, int oy)
        {
            if (item.Font != null) DrawText(g, item, ox, oy);
            else if (!item.Texture.IsDisposed) DrawSprite(g, item, ox, oy);
        }

        // Additive batches are drawn onto a layer over the area they cover, then added to the target (source * source alpha + destination).
        private void FlushAdditive(List<Item> list, Texture2D target)
        {
            // The layer covers the box around every item's rotated and scaled corners, grown one
            // pixel each side and clipped to the target: an unrotated 4 by 4 sprite at x 10.5 with
            // zero origin and scale 1 gives x0 10.5 and x1 14.5, so left is 9 and width is 16 - 9
            // = 7.
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (Item item in list)
            {
                Vector2 size = item.Font != null ? item.Font.MeasureString(item.Text) : new Vector2(item.Source.Width, item.Source.Height);
                float cos = (float)Math.Cos(item.Rotation), sin = (float)Math.Sin(item.Rotation);
                foreach (Vector2 corner in new[] { Vector2.Zero, new Vector2(size.X, 0f), new Vector2(0f, size.Y), size })
                {
                    Vector2 d = (corner - item.Origin) * item.Scale;
                    float x = item.Position.X + d.X * cos - d.Y * sin, y = item.Position.Y + d.X * sin + d.Y * cos;
                    x0 = Math.Min(x0, x); y0 = Math.Min(y0, y); x1 = Math.Max(x1, x); y1 = Math.Max(y1, y);
                }
            }
            int left = Math.Max(0, (int)Math.Floor(x0) - 1), top = Math.Max(0, (int)Math.Floor(y0) - 1);
            int width = Math.Min(target.Width, (int)Math.Ceiling(x1) + 1) - left, height = Math.Min(target.Height, (int)Math.Ceiling(y1) + 1) - top;
            if (width <= 0 || height <= 0) return;
            using (Bitmap layer = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppPArgb))
            {
                // DrawItem subtracts left and top, so layer pixel (x, y) corresponds to target
                // index (top + y) * target.Width + left + x in the loop below.
                using (System.Drawing.Graphics g = Graphics(layer)) foreach (Item item in list) DrawItem(g, item, left, top);
                int[] src = Texture2D.ReadPixels(layer), dst = (int[])target.Pixels().Clone();
                for (int y = 0; y < height; y++)
                    for (int x = 0; x < width; x++)
                    {
                        uint s = (uint)src[y * width + x];
                        int a = (int)(s >> 24);
                        if (a == 0) continue;
                        int i = (top + y) * target.Width + left + x;
                        uint d = (uint)dst[i];
                        int r = Math.Min(255, (int)((d >> 16) & 0xFF) + (int)((s >> 16) & 0xFF) * a / 255);
                        int gr = Math.Min(255, (int)((d >> 8) & 0xFF) + (int)((s >> 8) & 0xFF) * a / 255);
                        int b = Math.Min(255, (int)(d & 0xFF) + (int)(s & 0xFF) * a / 255);
                        // XNA's Additive state adds source alpha times itself to the destination
                        // alpha; here that sum is also raised to the largest of the three new
                        // colour channels before the cap at 255.
                        int da = Math.Min(255, Math.Max(Math.Max(r, gr), Math.Max(b, (int)(d >> 24) + a * a / 255)));
                        dst[i] = (da << 24) | (r << 16) | (gr << 8) | b;
                    }
                Texture2D.WritePixels(target.Bitmap, dst);
                target.Changed();
            }
        }

        private Color PremultipliedTint(Color c)
        {
            return blendState == BlendState.NonPremultiplied ? new Color(c.R * c.A / 255, c.G * c.A / 255, c.B * c.A / 255, c.A) : c;
        }

        private static void Transform(System.Drawing.Graphics g, Item item, float width, float height, int ox, int oy)
        {
            g.TranslateTransform(item.Position.X - ox, item.Position.Y - oy);
            if (item.Rotation != 0f) g.RotateTransform(MathHelper.ToDegrees(item.Rotation));
            g.ScaleTransform(item.Scale.X, item.Scale.Y);
            g.TranslateTransform(-item.Origin.X, -item.Origin.Y);
            // Flips mirror the image inside its quad; the quad's placement does not change.
            if ((item.Effects & SpriteEffects.FlipHorizontally) != 0) { g.TranslateTransform(width, 0f); g.ScaleTransform(-1f, 1f); }
            if ((item.Effects & SpriteEffects.FlipVertically) != 0) { g.TranslateTransform(0f, height); g.ScaleTransform(1f, -1f); }
        }

        private void DrawSprite(System.Drawing.Graphics g, Item item, int ox, int oy)
        {
            Rectangle src = item.Source;
            if (src.Width == 0 || src.Height == 0 || item.Scale.X == 0f || item.Scale.Y == 0f) return;
            Color tint = PremultipliedTint(item.Tint);
            if (tint.A == 0 && blendState != BlendState.Opaque) return;
            Bitmap image = item.Texture.Bitmap;
            Bitmap tinted = null;
            System.Drawing.RectangleF srcF = new System.Drawing.RectangleF(src.X, src.Y, src.Width, src.Height);
            if (tint != Color.White)
            {
                // A negative source size mirrors the sprite: tint the covered area, then mirror within it.
                Rectangle area = new Rectangle(Math.Min(src.X, src.X + src.Width), Math.Min(src.Y, src.Y + src.Height), Math.Abs(src.Width), Math.Abs(src.Height));
                image = tinted = item.Texture.Tinted(area, tint.R, tint.G, tint.B, tint.A);
                srcF = new System.Drawing.RectangleF(src.Width < 0 ? area.Width : 0, src.Height < 0 ? area.Height : 0, src.Width, src.Height);
            }
            if (item.Rotation == 0f && item.Effects == SpriteEffects.None)
            {
                g.DrawImage(image, new System.Drawing.RectangleF(item.Position.X - ox - item.Origin.X * item.Scale.X, item.Position.Y - oy - item.Origin.Y * item.Scale.Y,
                    src.Width * item.Scale.X, src.Height * item.Scale.Y), srcF, GraphicsUnit.Pixel);
            }
            else
            {
                Transform(g, item, src.Width, src.Height, ox, oy);
                g.DrawImage(image, new System.Drawing.RectangleF(0, 0, src.Width, src.Height), srcF, GraphicsUnit.Pixel);
                g.ResetTransform();
            }
            if (tinted != null) tinted.Dispose();
        }

        private void DrawText(System.Drawing.Graphics g, Item item, int ox, int oy)
        {
            SpriteFont font = item.Font;
            Vector2 size = font.MeasureString(item.Text);
            Transform(g, item, size.X, size.Y, ox, oy);
            using (SolidBrush brush = new SolidBrush(GraphicsDevice.ToDrawing(PremultipliedTint(item.Tint), true)))
            {
                float y = 0f;
                foreach (string line in item.Text.Replace("\r", "").Split('\n'))
                {
                    if (font.Spacing == 0f) g.DrawString(line, font.Font, brush, 0f, y, SpriteFont.Format);
                    else
                    {
                        float x = 0f;
                        foreach (char c in line) { g.DrawString(c.ToString(), font.Font, brush, x, y, SpriteFont.Format); x += font.CharWidth(c) + font.Spacing; }
                    }
                    y += font.LineSpacing;
                }
            }
            g.ResetTransform();
        }
    }
}
