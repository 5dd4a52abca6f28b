// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Graphics states and enums), written from the game's callers.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public enum SpriteSortMode { Deferred, Immediate, Texture, BackToFront, FrontToBack }
    [Flags] public enum SpriteEffects { None = 0, FlipHorizontally = 1, FlipVertically = 2 }
    public enum PrimitiveType { TriangleList, TriangleStrip, LineList, LineStrip }
    public enum SurfaceFormat { Color, Bgr565, Bgra5551, Bgra4444, Dxt1, Dxt3, Dxt5, NormalizedByte2, NormalizedByte4, Rgba1010102, Rg32, Rgba64, Alpha8, Single, Vector2, Vector4, HalfSingle, HalfVector2, HalfVector4, HdrBlendable }
    public enum BufferUsage { None, WriteOnly }
    public enum SetDataOptions { None, Discard, NoOverwrite }
    public enum VertexElementFormat { Single, Vector2, Vector3, Vector4, Color, Byte4, Short2, Short4, NormalizedShort2, NormalizedShort4, HalfVector2, HalfVector4 }
    public enum VertexElementUsage { Position, Color, TextureCoordinate, Normal, Binormal, Tangent, BlendIndices, BlendWeight, Depth, Fog, PointSize, Sample, TessellateFactor }
    public enum TextureFilter { Linear, Point, Anisotropic }

    public class BlendState
    {
        internal enum Kind { Opaque, AlphaBlend, Additive, NonPremultiplied }
        internal readonly Kind kind;
        private BlendState(Kind k) { kind = k; }
        public static readonly BlendState Opaque = new BlendState(Kind.Opaque);
        public static readonly BlendState AlphaBlend = new BlendState(Kind.AlphaBlend);
        public static readonly BlendState Additive = new BlendState(Kind.Additive);
        public static readonly BlendState NonPremultiplied = new BlendState(Kind.NonPremultiplied);
    }

    public class SamplerState
    {
        /// <summary>
        /// Only the filter is stored, so PointClamp and PointWrap, and likewise LinearClamp and
        /// LinearWrap, differ here only by reference, whereas XNA's sampler states also carry their
        /// address modes.
        /// </summary>
        public TextureFilter Filter { get; private set; }
        private SamplerState(TextureFilter f) { Filter = f; }
        public static readonly SamplerState PointClamp = new SamplerState(TextureFilter.Point);
        public static readonly SamplerState PointWrap = new SamplerState(TextureFilter.Point);
        public static readonly SamplerState LinearClamp = new SamplerState(TextureFilter.Linear);
        public static readonly SamplerState LinearWrap = new SamplerState(TextureFilter.Linear);
        public static readonly SamplerState AnisotropicClamp = new SamplerState(TextureFilter.Anisotropic);
    }

    public class DepthStencilState
    {
        /// <summary>
        /// These states hold no settings in this stub, unlike XNA, whose instances expose depth,
        /// stencil and culling properties, so callers can only tell them apart by reference.
        /// </summary>
        private DepthStencilState() { }
        public static readonly DepthStencilState Default = new DepthStencilState();
        public static readonly DepthStencilState DepthRead = new DepthStencilState();
        public static readonly DepthStencilState None = new DepthStencilState();
    }

    public class RasterizerState
    {
        private RasterizerState() { }
        public static readonly RasterizerState CullNone = new RasterizerState();
        public static readonly RasterizerState CullCounterClockwise = new RasterizerState();
    }
}

namespace Microsoft.Xna.Framework.Graphics.PackedVector
{
    public struct Short2
    {
        public uint PackedValue;
        public Short2(float x, float y) { PackedValue = (uint)(ushort)Pack(x) | ((uint)(ushort)Pack(y) << 16); }
        public Short2(Vector2 v) : this(v.X, v.Y) { }
        private static short Pack(float f) { return (short)Math.Round(MathHelper.Clamp(f, short.MinValue, short.MaxValue)); }
        public Vector2 ToVector2() { return new Vector2((short)PackedValue, (short)(PackedValue >> 16)); }
    }
}
