using Evergine.Common.Graphics;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics.Batchers
{
    /// <summary>
    /// Batch element.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BatchElement
    {
        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        /// <value>
        /// The id.
        /// </value>
        public int Id;

        /// <summary>
        /// Gets or sets the mesh information.
        /// </summary>
        /// <value>
        /// The mesh information.
        /// </value>
        public RenderMeshInfo MeshInfo;

        /// <summary>
        /// Gets or sets the cached transform.
        /// </summary>
        /// <value>
        /// The cached transform.
        /// </value>
        public Mathematics.Matrix4x4 CachedTransform;

        /// <summary>
        /// Gets or sets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        public bool IsDirty;

        /// <summary>
        /// Gets or sets the vertex count.
        /// </summary>
        /// <value>
        /// The vertex count.
        /// </value>
        public uint VertexCount;

        /// <summary>
        /// Gets or sets the vertex offset.
        /// </summary>
        /// <value>
        /// The vertex offset.
        /// </value>
        public uint VertexOffset;

        /// <summary>
        /// Gets or sets the element offset.
        /// </summary>
        /// <value>
        /// The element offset.
        /// </value>
        public uint ElementOffset;

        /// <summary>
        /// Gets or sets the index of the buffer offset.
        /// </summary>
        /// <value>
        /// The index of the buffer offset.
        /// </value>
        public int BufferOffsetIndex;

        /// <summary>
        /// Gets or sets the update counter;
        /// </summary>
        /// <value>
        /// The counter.
        /// </value>
        public int UpdateCounter;

        /// <summary>
        /// Gets or sets the index offset.
        /// </summary>
        /// <value>
        /// The index offset.
        /// </value>
        public uint StartIndexOffset;

        /// <summary>
        /// Gets or sets the vertex offset.
        /// </summary>
        /// <value>
        /// The vertex offset.
        /// </value>
        public uint StartVertexOffset;
    }
}
