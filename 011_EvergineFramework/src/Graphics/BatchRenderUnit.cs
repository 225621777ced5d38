/*
 * Draws one merged batch built by BatcherMeshProcessor. The unit holds only its BatchId.
 * Everything else is read at draw time from the processor's BatchSettings entry for that id: the
 * bounding box, the material template, the shared buffer and its offsets. Collect must run for a
 * draw context before PassIsAvailable and Render, because it caches the material entry and fills
 * the dynamic constant-buffer offsets that they use.
 */
using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    internal class BatchRenderUnit : RenderUnit
    {
        /// <summary>
        /// Index into meshProcessor.BatchSettings; EmitBatch reuses this same unit whenever it
        /// fills the same slot on later frames.
        /// </summary>
        public int BatchId;
        private MaterialResourcesCacheEntry materialResources;
        public BatcherMeshProcessor meshProcessor;
        private uint[] dynamicCBufferOffsets;

        /// <summary>
        /// Null when any element of the batch had no bounding box of its own.
        /// </summary>
        public override BoundingBox? BoundingBox => this.meshProcessor.BatchSettings[this.BatchId].BoundingBox;

        public BatchRenderUnit(int batchId, BatcherMeshProcessor meshProcessor)
        {
            this.BatchId = batchId;
            this.meshProcessor = meshProcessor;
        }

        public override void Collect(DrawContext drawContext)
        {
            var meshInfoTemplate = this.meshProcessor.BatchSettings[this.BatchId].MeshTemplate;
            // Identity because the batch's vertices were already transformed into world space when
            // the processor copied them into its buffer.
            drawContext.EffectAutoParamSource.World = Matrix4x4.Identity;
            drawContext.EffectAutoParamSource.PreWorld = Matrix4x4.Identity;
            // The material comes from the batch's template mesh, which is the first element
            // emitted into it; CouldBatch only groups meshes that share the same material
            // instance.
            this.materialResources = meshInfoTemplate.MaterialResources[drawContext.ID];
            this.materialResources?.SetResources(drawContext.EffectAutoParamSource, ref this.dynamicCBufferOffsets);
        }

        public override bool PassIsAvailable(DrawContext drawContext, int passId)
        {
            // False until Collect has found material resources for this draw context.
            return this.materialResources != null && this.materialResources.PassIsAvailable(passId);
        }

        public override void CollectBarriers(DrawContext drawContext, int passId, System.Collections.Generic.List<Common.Graphics.Buffer.Barrier> bufferBarriers, System.Collections.Generic.List<Texture.Barrier> textureBarriers)
        {
            var materialResources = this.meshProcessor.BatchSettings[this.BatchId].MeshTemplate.MaterialResources[drawContext.ID].PassResources[passId];
            materialResources.MaterialPassResourceSet.ResourceSet.CollectBarriers(bufferBarriers, textureBarriers);
        }

        /// <summary>
        /// Nothing to upload here; the processor fills and maps its shared buffer in its own
        /// Collect.
        /// </summary>
        public override void Prepare(CommandBuffer commandBuffer, DrawContext drawContext)
        {
        }

        public override void Render(CommandBuffer commandBuffer, DrawContext drawContext, int passId = 0)
        {
            ref var batchSetting = ref this.meshProcessor.BatchSettings[this.BatchId];
            ref var materialResources = ref batchSetting.MeshTemplate.MaterialResources[drawContext.ID].PassResources[passId];
            var indexBuffer = batchSetting.MeshTemplate.Mesh.IndexBuffer;

            commandBuffer.SetGraphicsPipelineState(materialResources.Pipeline);

            commandBuffer.SetResourceSet(materialResources.MaterialPassResourceSet.ResourceSet, 0, this.dynamicCBufferOffsets);
        
            commandBuffer.SetVertexBuffers(batchSetting.VertexBuffers, batchSetting.VertexBufferOffsets);

            uint multiviewInstancingCount = (uint)drawContext.MultiviewInstancingCount;
            if (indexBuffer != null)
            {
                // Offset of the first element's indices; the elements' index ranges follow one
                // another in the buffer, so one draw of ElementCount indices covers the whole
                // batch.
                uint indexOffset = this.meshProcessor.BufferOffsets[batchSetting.IndexBufferOffsetIndex];
                commandBuffer.SetIndexBuffer(this.meshProcessor.Buffer, batchSetting.IndexFormat, indexOffset);

                // With multiview, each view is drawn as one instance of the same batch.
                if (multiviewInstancingCount > 1)
                {
                    commandBuffer.DrawIndexedInstanced((uint)batchSetting.ElementCount, multiviewInstancingCount, 0, 0, 0);
                }
                else
                {
                    commandBuffer.DrawIndexed((uint)batchSetting.ElementCount);
                }
            }
            else
            {
                if (multiviewInstancingCount > 1)
                {
                    commandBuffer.DrawInstanced((uint)batchSetting.ElementCount, multiviewInstancingCount);
                }
                else
                {
                    commandBuffer.Draw((uint)batchSetting.ElementCount);
                }
            }
        }
    }
}
