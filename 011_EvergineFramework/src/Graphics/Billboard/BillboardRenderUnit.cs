/*
 * Draws one billboard batch prepared by BillboardMeshProcessor, identified by its slot index in
 * the processor's Batches array. Collect must run before CollectBarriers and Render, since it
 * stores the slot's resource set, fetched through GetResourceSet. Render binds the slot's pipeline
 * and resource set with the processor's current Mesh and offsets the instance stream to the
 * batch's first record.
 */
namespace Evergine.Framework.Graphics.Billboard
{
    using System.Collections.Generic;
    using Evergine.Common.Graphics;

    public class BillboardRenderUnit : RenderUnit
    {
        private readonly BillboardMeshProcessor billboardProcessor;
        private readonly int batchId;
        /// <summary>
        /// Byte offsets for the two vertex streams: entry 0, the quad, stays 0, and entry 1 is set
        /// on each draw to the batch's start in the instancing buffer.
        /// </summary>
        private readonly uint[] vertexBufferOffsets;

        public BillboardRenderUnit(BillboardMeshProcessor billboardProcessor, int batchId)
        {
            this.billboardProcessor = billboardProcessor;
            this.batchId = batchId;

            this.vertexBufferOffsets = new uint[2];
        }

        /// <inheritdoc/>
        public override bool PassIsAvailable(DrawContext drawContext, int passId) => drawContext.RenderPath.DefaultPathId == passId;

        /// <inheritdoc/>
        public override void CollectBarriers(DrawContext drawContext, int passId, List<Buffer.Barrier> bufferBarriers, List<Texture.Barrier> textureBarriers)
        {
            // Uses the resource set that Collect stored for this slot.
            this.billboardProcessor.Batches[this.batchId].ResourceSet.CollectBarriers(bufferBarriers, textureBarriers);
        }

        /// <inheritdoc/>
        public override void Collect(DrawContext drawContext)
        {
            ref BillboardSetting batch = ref this.billboardProcessor.Batches[this.batchId];

            batch.ResourceSet = this.billboardProcessor.GetResourceSet(
                                          drawContext,
                                          batch.BillboardTexture,
                                          batch.BillboardSampler);
        }

        /// <inheritdoc/>
        public override void Prepare(CommandBuffer commandBuffer, DrawContext drawContext)
        {
        }

        /// <inheritdoc/>
        public override void Render(CommandBuffer commandBuffer, DrawContext drawContext, int passId)
        {
            ref BillboardSetting batch = ref this.billboardProcessor.Batches[this.batchId];
            Mesh mesh = this.billboardProcessor.Mesh;

            // For example, with IndexOffset 100, drawing starts at instance record 100, which is
            // 100 strides in bytes.
            this.vertexBufferOffsets[1] = (uint)(batch.IndexOffset * BillboardInstancingData.VertexFormat.Stride);

            commandBuffer.SetGraphicsPipelineState(batch.PipelineState);
            commandBuffer.SetResourceSet(batch.ResourceSet);
            commandBuffer.SetVertexBuffers(mesh.Buffers, this.vertexBufferOffsets);
            commandBuffer.SetIndexBuffer(mesh.IndexBuffer.Buffer, IndexFormat.UInt16);
            // A single billboard uses a plain indexed draw; a larger batch draws the quad's
            // indices once per billboard as instances.
            if (batch.IndexCount > 1)
            {
                commandBuffer.DrawIndexedInstanced((uint)mesh.ElementCount, (uint)batch.IndexCount, (uint)mesh.IndexOffset, (uint)mesh.VertexOffset);
            }
            else
            {
                commandBuffer.DrawIndexed((uint)mesh.ElementCount, (uint)mesh.IndexOffset, (uint)mesh.VertexOffset);
            }
        }
    }
}
