/*
 * Bundles the GPU vertex buffers, optional index buffer, topology and draw range of one piece of
 * geometry. Each public constructor checks its buffers and passes them to the private constructor.
 * The private constructor copies the buffers and their offsets into parallel arrays, builds the
 * input layouts, sums their strides and hashes the layouts once. The draw count is stored as
 * ElementCount, and PrimitiveCount converts to and from it through the topology.
 */
using Evergine.Common.Graphics;
using Evergine.Mathematics;
using System;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Graphics
{
    public class Mesh
    {
        public readonly InputLayouts InputLayouts;
        public readonly uint InputLayoutHash;

        /// <summary>
        /// Buffers and Offsets share the order of VertexBuffers, one entry for each slot.
        /// </summary>
        public readonly VertexBuffer[] VertexBuffers;
        public readonly Buffer[] Buffers;
        public readonly uint[] Offsets;

        public readonly IndexBuffer IndexBuffer;
        public readonly PrimitiveTopology PrimitiveTopology;

        public int ElementCount;
        internal readonly ushort VertexSize;
        public int PrimitiveCount
        {
            get
            {
                // Derived on each read, so ElementCount is the only stored count.
                return this.PrimitiveTopology.ToPrimitiveCount(this.ElementCount);
            }

            set
            {
                this.ElementCount = this.PrimitiveTopology.ToIndexCount(value);
            }
        }

        public int VertexOffset;

        public int IndexOffset;

        /// <summary>
        /// Null means the bounds are unknown; MeshContainer skips such meshes when merging.
        /// </summary>
        public BoundingBox? BoundingBox;

        public bool AllowBatching = true;

        public int MaterialIndex;

        public Mesh(
            VertexBuffer[] vertexBuffers,
            IndexBuffer indexBuffer,
            PrimitiveTopology primitiveTopology)
            : this(
                vertexBuffers ?? throw new ArgumentNullException("vertexBuffers"),
                indexBuffer ?? throw new ArgumentNullException("indexBuffer"),
                  primitiveTopology,
                  primitiveCount: primitiveTopology.ToPrimitiveCount(indexBuffer.IndexCount),
                  vertexOffset: 0,
                  indexOffset: 0,
                  false)
        {
        }

        public Mesh(
            VertexBuffer[] vertexBuffers,
            PrimitiveTopology primitiveTopology,
            int primitiveCount,
            int vertexOffset)
            : this(
                vertexBuffers ?? throw new ArgumentNullException("vertexBuffers"),
                null,
                primitiveTopology,
                primitiveCount,
                vertexOffset,
                0,
                false)
        {
        }

        public Mesh(
            VertexBuffer[] vertexBuffers,
            IndexBuffer indexBuffer,
            PrimitiveTopology primitiveTopology,
            int primitiveCount,
            int vertexOffset = 0,
            int indexOffset = 0,
            int materialIndex = 0)
            : this(
                  vertexBuffers ?? throw new ArgumentNullException("vertexBuffers"),
                  indexBuffer ?? throw new ArgumentNullException("indexBuffer"),
                  primitiveTopology,
                  primitiveCount,
                  vertexOffset,
                  indexOffset,
                  false)
        {
            // Set after the chained constructor, which leaves MaterialIndex at zero.
            this.MaterialIndex = materialIndex;
        }

        private Mesh(
            VertexBuffer[] vertexBuffers,
            IndexBuffer indexBuffer,
            PrimitiveTopology primitiveTopology,
            int primitiveCount,
            int vertexOffset,
            int indexOffset,
            bool checkBuffers)
        {
            this.VertexBuffers = vertexBuffers;
            this.IndexBuffer = indexBuffer;
            this.PrimitiveTopology = primitiveTopology;
            // Goes through the property setter, so the stored value is an element count.
            this.PrimitiveCount = primitiveCount;
            this.VertexOffset = vertexOffset;
            this.IndexOffset = indexOffset;

            int slots = this.VertexBuffers.Length;
            this.Buffers = new Buffer[slots];
            this.Offsets = new uint[slots];

            this.InputLayouts = new InputLayouts();
            for (int i = 0; i < this.VertexBuffers.Length; i++)
            {
                VertexBuffer vertexBuffer = this.VertexBuffers[i];
                this.Buffers[i] = vertexBuffer.Buffer;
                this.Offsets[i] = (uint)vertexBuffer.Offset;

                this.InputLayouts.Add(vertexBuffer.LayoutDescription);

                // Sums the strides of all slots; for example, strides of 12 and 16 give a
                // VertexSize of 28.
                this.VertexSize += (ushort)vertexBuffer.LayoutDescription.Stride;
            }

            // Computed once here; later changes to InputLayouts are not reflected in the hash.
            this.InputLayoutHash = (uint)this.InputLayouts.GetHashCode();
        }
    }
}
