/*
 * Holds the state of one mesh batch: offsets into shared index and vertex buffers, the range of
 * batch elements it covers, the template mesh, its render unit and a dirty flag.
 */
using Evergine.Common.Graphics;
using Buffer = Evergine.Common.Graphics.Buffer;
using Evergine.Mathematics;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics.Batchers
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct BatchSetting
    {
        public uint BufferOffset;

        public int IndexBufferOffsetIndex;

        public int VertexBufferOffsetIndex;

        /// <summary>
        /// With BatchElementCount, gives the first batch element of this batch and how many follow
        /// it.
        /// </summary>
        public int BatchElementIndex;

        public int BatchElementCount;

        public int ElementCount;

        public uint ElementOffset;

        public IndexFormat IndexFormat;

        public RenderMeshInfo MeshTemplate;

        public BatchRenderUnit BatchRenderUnit;

        public bool IsDirty;

        public Buffer[] VertexBuffers;

        public uint[] VertexBufferOffsets;

        /// <summary>
        /// Nullable, so a batch can have no bounding box.
        /// </summary>
        public BoundingBox? BoundingBox;
    }
}
