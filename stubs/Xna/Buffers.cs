// Stand-in for the XNA Framework 4.0 (Microsoft.Xna.Framework.Graphics vertex/index buffers): data is kept, nothing is drawn.
using System;

namespace Microsoft.Xna.Framework.Graphics
{
    public interface IVertexType
    {
        VertexDeclaration VertexDeclaration { get; }
    }

    public struct VertexElement
    {
        public int Offset { get; set; }
        public VertexElementFormat VertexElementFormat { get; set; }
        public VertexElementUsage VertexElementUsage { get; set; }
        public int UsageIndex { get; set; }
        public VertexElement(int offset, VertexElementFormat elementFormat, VertexElementUsage elementUsage, int usageIndex) : this()
        {
            Offset = offset; VertexElementFormat = elementFormat; VertexElementUsage = elementUsage; UsageIndex = usageIndex;
        }
    }

    public class VertexDeclaration : GraphicsResource
    {
        private readonly VertexElement[] elements;
        public int VertexStride { get; private set; }
        public VertexDeclaration(params VertexElement[] elements) : this(0, elements) { }
        public VertexDeclaration(int vertexStride, params VertexElement[] elements)
        {
            this.elements = (VertexElement[])elements.Clone();
            int end = 0;
            foreach (VertexElement e in elements) end = Math.Max(end, e.Offset + Size(e.VertexElementFormat));
            VertexStride = vertexStride > 0 ? vertexStride : end;
        }
        public VertexElement[] GetVertexElements() { return (VertexElement[])elements.Clone(); }
        private static int Size(VertexElementFormat f)
        {
            switch (f)
            {
                case VertexElementFormat.Vector2: case VertexElementFormat.Short4: case VertexElementFormat.NormalizedShort4: case VertexElementFormat.HalfVector4: return 8;
                case VertexElementFormat.Vector3: return 12;
                case VertexElementFormat.Vector4: return 16;
                default: return 4;
            }
        }
    }

    public class VertexBuffer : GraphicsResource
    {
        private Array data;
        public VertexDeclaration VertexDeclaration { get; private set; }
        public int VertexCount { get; private set; }
        public BufferUsage BufferUsage { get; private set; }
        public VertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage usage)
        {
            GraphicsDevice = graphicsDevice; VertexDeclaration = vertexDeclaration; VertexCount = vertexCount; BufferUsage = usage;
        }
        public void SetData<T>(T[] data) where T : struct { SetData(0, data, 0, data.Length, 0); }
        public void SetData<T>(T[] data, int startIndex, int elementCount) where T : struct { SetData(0, data, startIndex, elementCount, 0); }
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride) where T : struct
        {
            if (this.data == null) this.data = new T[VertexCount];
            int stride = vertexStride > 0 ? vertexStride : VertexDeclaration.VertexStride;
            // Keeps whole T elements rather than bytes, using offsetInBytes divided by the stride
            // as a vertex index (offset 48 with stride 24 starts at vertex 2), and makes no size
            // checks; XNA writes raw bytes at that byte offset.
            Array.Copy(data, startIndex, this.data, stride > 0 ? offsetInBytes / stride : 0, elementCount);
        }
        public void GetData<T>(T[] data) where T : struct { if (this.data != null) Array.Copy(this.data, data, Math.Min(data.Length, this.data.Length)); }
    }

    public class DynamicVertexBuffer : VertexBuffer
    {
        public DynamicVertexBuffer(GraphicsDevice graphicsDevice, VertexDeclaration vertexDeclaration, int vertexCount, BufferUsage usage)
            : base(graphicsDevice, vertexDeclaration, vertexCount, usage) { }
        // Contents are only lost with a lost device, which the stand-in never has.
        public bool IsContentLost { get { return false; } }
        public void SetData<T>(int offsetInBytes, T[] data, int startIndex, int elementCount, int vertexStride, SetDataOptions options) where T : struct
        {
            // The options are ignored. In XNA, Discard and NoOverwrite change only how the write
            // is synchronised with drawing.
            SetData(offsetInBytes, data, startIndex, elementCount, vertexStride);
        }
    }

    public class IndexBuffer : GraphicsResource
    {
        private Array data;
        public int IndexCount { get; private set; }
        public Type IndexType { get; private set; }
        public IndexBuffer(GraphicsDevice graphicsDevice, Type indexType, int indexCount, BufferUsage usage)
        {
            GraphicsDevice = graphicsDevice; IndexType = indexType; IndexCount = indexCount;
        }
        public void SetData<T>(T[] data) where T : struct { this.data = (T[])data.Clone(); }
        public void GetData<T>(T[] data) where T : struct { if (this.data != null) Array.Copy(this.data, data, Math.Min(data.Length, this.data.Length)); }
    }
}
