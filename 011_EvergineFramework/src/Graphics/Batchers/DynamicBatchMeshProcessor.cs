namespace Evergine.Framework.Graphics.Batchers
{
    using Evergine.Common.Graphics;
    using Evergine.Common.Graphics.VertexFormats;

    /// <summary>
    /// The batched instancing processor.
    /// </summary>
    public class DynamicBatchMeshProcessor : BatcherMeshProcessor
    {
        private const int DefaultMaxVerticesPerBatchedMesh = 320;

        /// <summary>
        /// The size limit of meshes to be batched.
        /// </summary>
        public int MeshSizeLimit;

        /// <inheritdoc/>
        public override float Priority => 1;

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicBatchMeshProcessor"/> class.
        /// </summary>
        public DynamicBatchMeshProcessor()
        {
            // VertexPositionTexture has a 20-byte stride (position plus one texture coordinate),
            // so the default limit is 320 * 20 = 6400.
            this.MeshSizeLimit = DefaultMaxVerticesPerBatchedMesh * (int)VertexPositionTexture.VertexFormat.Stride;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DynamicBatchMeshProcessor"/> class.
        /// </summary>
        /// <param name="meshSizeLimit">The size limit of meshes to be batched.</param>
        public DynamicBatchMeshProcessor(int meshSizeLimit)
        {
            this.MeshSizeLimit = meshSizeLimit;
        }

        /// <inheritdoc />
        protected override bool CheckMeshRequirements(RenderMeshInfo meshInfo)
        {
            // Meshes must opt in through AllowBatching. The limit is exclusive, so a mesh whose
            // product equals MeshSizeLimit is not batched.
            return meshInfo.Mesh.AllowBatching &&
                   meshInfo.Mesh.VertexBuffers[0].VertexCount * meshInfo.Mesh.VertexSize < this.MeshSizeLimit;
        }
    }
}
