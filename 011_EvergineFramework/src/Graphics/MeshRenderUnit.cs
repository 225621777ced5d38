/*
 * Draws a single mesh with its own transform and material, optionally instanced. Collect writes
 * the mesh's world and pre-world matrices into the effect parameters and caches the material entry
 * for the given draw context. PassIsAvailable, CollectBarriers and Render then read that cached
 * entry, so Collect must be called first for each context. Render binds the pipeline, resources,
 * vertex buffers and index buffer, then picks one of four draw calls depending on whether the mesh
 * is indexed and whether more than one instance is needed.
 */
using System.Collections.Generic;
using Convert = System.Convert;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Defines a mesh render unit.
    /// </summary>
    public class MeshRenderUnit : RenderUnit
    {
        /// <summary>
        /// Filled through SetResources in Collect and passed unchanged to SetResourceSet in Render.
        /// </summary>
        private uint[] dynamicCBufferOffsets;
        private MaterialResourcesCacheEntry materialResources;

        /// <summary>
        /// Info mesh render.
        /// </summary>
        public RenderMeshInfo Info;

        /// <summary>
        /// The Instances count.
        /// </summary>
        public uint InstanceCount;

        /// <inheritdoc/>
        public override BoundingBox? BoundingBox => this.Info.BoundingBox;

        /// <summary>
        /// Initializes a new instance of the <see cref="MeshRenderUnit"/> class.
        /// </summary>
        /// <param name="instanceCount">The instance count.</param>
        public MeshRenderUnit(uint instanceCount = 1)
        {
            // Info is left unset here and must be assigned before Collect runs.
            this.InstanceCount = instanceCount;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MeshRenderUnit"/> class.
        /// </summary>
        /// <param name="info">The mesh info.</param>
        /// <param name="instanceCount">The instance count.</param>
        public MeshRenderUnit(RenderMeshInfo info, uint instanceCount = 1)
        {
            this.Info = info;
            this.InstanceCount = instanceCount;
        }

        /// <inheritdoc/>
        public override void Collect(DrawContext drawContext)
        {
            drawContext.EffectAutoParamSource.World = this.Info.Transform;
            drawContext.EffectAutoParamSource.PreWorld = this.Info.preTransform;

            this.materialResources = this.Info.MaterialResources[drawContext.ID];
            // When this context has no entry, materialResources is null and PassIsAvailable
            // returns false for every pass.
            this.materialResources?.SetResources(drawContext.EffectAutoParamSource, ref this.dynamicCBufferOffsets);
        }

        /// <inheritdoc/>
        public override bool PassIsAvailable(DrawContext drawContext, int passId)
        {
            return this.materialResources != null && this.materialResources.PassIsAvailable(passId);
        }

        /// <inheritdoc/>
        public override void CollectBarriers(DrawContext drawContext, int passId, System.Collections.Generic.List<Common.Graphics.Buffer.Barrier> bufferBarriers, System.Collections.Generic.List<Texture.Barrier> textureBarriers)
        {
            MaterialPassResourceSet materialPassResourceSet = this.materialResources.PassResources[passId].MaterialPassResourceSet;
            // A pass without a resource set contributes no barriers.
            if (materialPassResourceSet != null)
            {
                materialPassResourceSet.ResourceSet.CollectBarriers(bufferBarriers, textureBarriers);
            }
        }

        /// <inheritdoc/>
        public override void Prepare(CommandBuffer commandBuffer, DrawContext drawContext)
        {
        }

        /// <inheritdoc/>
        public override void Render(CommandBuffer commandBuffer, DrawContext drawContext, int passId = 0)
        {
            ref var materialResources = ref this.materialResources.PassResources[passId];
            var resourceSet = materialResources.MaterialPassResourceSet.ResourceSet;

            commandBuffer.SetGraphicsPipelineState(materialResources.Pipeline);

            commandBuffer.SetResourceSet(resourceSet, 0, this.dynamicCBufferOffsets);

            commandBuffer.SetVertexBuffers(this.Info.Mesh.Buffers, this.Info.Mesh.Offsets);

            // Instances multiply with multiview views; for example, InstanceCount 3 with 2 views
            // draws 6 instances.
            uint totalInstanceCount = this.InstanceCount * (uint)drawContext.MultiviewInstancingCount;
            var indexBuffer = this.Info.Mesh.IndexBuffer;

            if (indexBuffer != null)
            {
                // The mesh's index buffer is bound with its own format and byte offset, unlike the
                // batched path, which rewrites indices into a shared buffer.
                commandBuffer.SetIndexBuffer(indexBuffer.Buffer, indexBuffer.IndexFormat, (uint)this.Info.Mesh.IndexBuffer.Offset);

                // A single instance uses the plain draw calls; IndexOffset and VertexOffset select
                // the mesh's range inside its buffers.
                if (totalInstanceCount > 1)
                {
                    commandBuffer.DrawIndexedInstanced((uint)this.Info.Mesh.ElementCount, totalInstanceCount, (uint)this.Info.Mesh.IndexOffset, (uint)this.Info.Mesh.VertexOffset);
                }
                else
                {
                    commandBuffer.DrawIndexed((uint)this.Info.Mesh.ElementCount, (uint)this.Info.Mesh.IndexOffset, (uint)this.Info.Mesh.VertexOffset);
                }
            }
            else
            {
                if (totalInstanceCount > 1)
                {
                    commandBuffer.DrawInstanced((uint)this.Info.Mesh.ElementCount, totalInstanceCount, (uint)this.Info.Mesh.VertexOffset);
                }
                else
                {
                    commandBuffer.Draw((uint)this.Info.Mesh.ElementCount, (uint)this.Info.Mesh.VertexOffset);
                }
            }
        }
    }
}
