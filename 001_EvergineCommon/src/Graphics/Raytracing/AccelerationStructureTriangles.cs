/*
 * Locates indexed triangle geometry for an acceleration structure: an index buffer and a vertex
 * buffer, each with format, count and offset.
 */
namespace Evergine.Common.Graphics.Raytracing
{
    public class AccelerationStructureTriangles : AccelerationStructureGeometry
    {
        public Buffer IndexBuffer;
        public IndexFormat IndexFormat;
        public uint IndexCount;
        public uint IndexOffset;

        public Buffer VertexBuffer;
        public PixelFormat VertexFormat;
        public uint VertexStride;
        public uint VertexCount;
        public uint VertexOffset;
    }
}
