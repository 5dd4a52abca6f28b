using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Graphics.PackedVector;

namespace DungeonMans
{
    /// <summary>
    /// One corner of a vertex-shader particle quad: the corner, the start position and velocity,
    /// per-particle random values and the creation time the shader animates from.
    /// </summary>
    public struct ParticleVertex : IVertexType
    {
        public Short2 Corner;
        public Vector3 pos;
        public Vector3 velocity;
        public Color randomValues;
        public float creationTime;

        public static readonly VertexDeclaration VertexDeclaration = new VertexDeclaration
        (
            new VertexElement(0, VertexElementFormat.Short2, VertexElementUsage.Position, 0),
            new VertexElement(4, VertexElementFormat.Vector3, VertexElementUsage.Position, 1),
            new VertexElement(16, VertexElementFormat.Vector3, VertexElementUsage.Normal, 0),
            new VertexElement(28, VertexElementFormat.Color, VertexElementUsage.Color, 0),
            new VertexElement(32, VertexElementFormat.Single, VertexElementUsage.TextureCoordinate, 0)
        );

        public static readonly int vertexStride = VertexDeclaration.VertexStride;

        VertexDeclaration IVertexType.VertexDeclaration
        {
            get { return VertexDeclaration; }
        }
    }
}
