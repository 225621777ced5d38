using Evergine.Common.Graphics;
using Evergine.Mathematics;
using Buffer = Evergine.Common.Graphics.Buffer;

namespace Evergine.Framework.Particles.Helpers
{
    /// <summary>
    /// Entity mesh data for the compute path: the static vertices (xyz plus their transform index
    /// in w), indices and transforms go to structured buffers; skinned meshes give their skinning
    /// output buffers.
    /// </summary>
    public class EntityMeshComputeData : EntityMeshData
    {
        private readonly GraphicsContext graphicsContext;
        private Matrix4x4[] worldTransforms;

        /// <summary>
        /// Initializes a new instance of the <see cref="EntityMeshComputeData"/> class.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        public EntityMeshComputeData(GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
        }

        /// <summary>
        /// Gets the static vertices buffer.
        /// </summary>
        public Buffer VertexBuffer { get; private set; }

        /// <summary>
        /// Gets the indices buffer.
        /// </summary>
        public Buffer IndicesBuffer { get; private set; }

        /// <summary>
        /// Gets the world transforms buffer.
        /// </summary>
        public Buffer TransformBuffer { get; private set; }

        /// <summary>
        /// Gets the skinned positions buffer.
        /// </summary>
        public Buffer SKPositionBuffer => this.skinnedRenderers.Count > 0 ? this.skinnedRenderers[0].SkinnedPositionBuffer : null;

        /// <summary>
        /// Gets the skinned normals buffer.
        /// </summary>
        public Buffer SKNormalBuffer => this.skinnedRenderers.Count > 0 ? this.skinnedRenderers[0].SkinnedNormalBuffer : null;

        /// <inheritdoc />
        public override void RefreshEntity(Entity entity)
        {
            base.RefreshEntity(entity);

            if (this.positions.Count > 0)
            {
                var vertices = new Vector4[this.positions.Count];
                for (int i = 0; i < vertices.Length; i++)
                {
                    var p = this.positions[i];
                    vertices[i] = new Vector4(p.X, p.Y, p.Z, this.owners[i]);
                }

                this.VertexBuffer = this.CreateStructured(vertices, 16);
                this.IndicesBuffer = this.CreateStructured(this.indices.ToArray(), 4);
                this.worldTransforms = new Matrix4x4[this.transforms.Count];
                this.FillTransforms();
                this.TransformBuffer = this.CreateStructured(this.worldTransforms, 64);
            }
        }

        /// <summary>
        /// Uploads the current world transforms of the static meshes.
        /// </summary>
        /// <param name="commandBuffer">The command buffer.</param>
        public void RefreshComputeParameters(CommandBuffer commandBuffer)
        {
            if (this.TransformBuffer != null)
            {
                this.FillTransforms();
                commandBuffer.UpdateBufferData(this.TransformBuffer, this.worldTransforms);
            }
        }

        /// <inheritdoc />
        public override void ClearEntity()
        {
            base.ClearEntity();
            this.VertexBuffer?.Dispose();
            this.IndicesBuffer?.Dispose();
            this.TransformBuffer?.Dispose();
            this.VertexBuffer = null;
            this.IndicesBuffer = null;
            this.TransformBuffer = null;
            this.worldTransforms = null;
        }

        private void FillTransforms()
        {
            for (int i = 0; i < this.worldTransforms.Length; i++)
            {
                this.worldTransforms[i] = this.transforms[i].WorldTransform;
            }
        }

        private Buffer CreateStructured<T>(T[] data, int stride)
            where T : unmanaged
        {
            var description = new BufferDescription((uint)(data.Length * stride), BufferFlags.ShaderResource | BufferFlags.Structured, ResourceUsage.Default, ResourceCpuAccess.None, stride);
            return this.graphicsContext.Factory.CreateBuffer(data, ref description);
        }
    }
}
