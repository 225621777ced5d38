/*
 * Draws one sprite batch recorded by SpriteMeshProcessor. The unit holds only its batch slot index
 * and reads everything else from the processor's shared Batches entry. In Collect it fetches a
 * resource set for the batch's texture and sampler and stores it in that entry. In Render it binds
 * the entry's pipeline and resource set, offsets the instancing buffer to the batch's first
 * sprite, and draws the shared quad once per sprite.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics.Sprite
{
    public class SpriteBatchRenderUnit : RenderUnit
    {
        private SpriteMeshProcessor spriteProcessor;
        /// <summary>
        /// Index into spriteProcessor.Batches, fixed at construction; the processor reuses the unit
        /// for the same slot in later frames.
        /// </summary>
        private int batchId;

        /// <summary>
        /// Byte offsets per vertex buffer slot of the Mesh; slot 0 (quad positions) stays 0 and
        /// only slot 1 changes per draw.
        /// </summary>
        private int[] vertexBufferOffsets;

        public SpriteBatchRenderUnit(SpriteMeshProcessor spriteProcessor, int batchId)
        {
            this.spriteProcessor = spriteProcessor;
            this.batchId = batchId;
            this.vertexBufferOffsets = new int[2]; // first -> vertices buffer, second -> instancing buffer
        }

        public override void Collect(DrawContext drawContext)
        {
            // Taken by ref so the resource set is written into the shared batch entry that Render
            // reads, not into a copy.
            ref SpriteBatchSetting setting = ref this.spriteProcessor.Batches[this.batchId];
            setting.ResourceSet = this.spriteProcessor.GetResourceSet(drawContext, setting.SpriteTexture, setting.SpriteSampler);
        }

        public override bool PassIsAvailable(DrawContext drawContext, int passId)
        {
            // Sprites take part only in the render path's default pass.
            return drawContext.RenderPath.DefaultPathId == passId;
        }

        public override void Prepare(CommandBuffer commandBuffer, DrawContext drawContext)
        {
        }

        public override void Render(CommandBuffer commandBuffer, DrawContext drawContext, int passId)
        {
            ref SpriteBatchSetting setting = ref this.spriteProcessor.Batches[this.batchId];

            var mesh = this.spriteProcessor.Mesh;
            // The byte offset makes instance 0 read this batch's first sprite; with IndexOffset 10
            // the instancing stream starts at 10 * Stride bytes, so the batch reads sprites 10
            // onward.
            this.vertexBufferOffsets[1] = setting.IndexOffset * (int)SpriteInstancingData.VertexFormat.Stride;

            commandBuffer.SetGraphicsPipelineState(setting.PipelineState);
            commandBuffer.SetResourceSet(setting.ResourceSet);
            commandBuffer.SetVertexBuffers(mesh.Buffers, this.vertexBufferOffsets);
            commandBuffer.SetIndexBuffer(mesh.IndexBuffer.Buffer, IndexFormat.UInt16, 0);

            // A single sprite is drawn without instancing; more sprites draw the six-index quad
            // IndexCount times, one instance per sprite.
            if (setting.IndexCount > 1)
            {
                commandBuffer.DrawIndexedInstanced((uint)mesh.ElementCount, (uint)setting.IndexCount, (uint)mesh.IndexOffset, (uint)mesh.VertexOffset);
            }
            else
            {
                commandBuffer.DrawIndexed((uint)mesh.ElementCount, (uint)mesh.IndexOffset, (uint)mesh.VertexOffset);
            }
        }
    }
}
