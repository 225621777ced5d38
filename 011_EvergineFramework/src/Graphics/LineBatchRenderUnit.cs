/*
 * Draws one line batch from its LineBatch info. Collect sets the world and pre-world transforms
 * and caches the material entry for the draw context. Prepare pushes changed vertex data to the
 * GPU, and Render issues a non-indexed draw starting at the mesh's vertex offset. Collect must
 * come first, since CollectBarriers and Render read the cached material entry.
 */
using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    internal class LineBatchRenderUnit : RenderUnit
    {
        private MaterialResourcesCacheEntry materialResources;
        /// <summary>
        /// Passed by ref to SetResources on every Collect, then handed to SetResourceSet in Render.
        /// </summary>
        private uint[] dynamicCBufferOffsets = new uint[1];

        public LineBatch Info;

        public override void Collect(DrawContext drawContext)
        {
            drawContext.EffectAutoParamSource.World = this.Info.Transform;
            drawContext.EffectAutoParamSource.PreWorld = this.Info.preTransform;
            this.materialResources = this.Info.MaterialResources[drawContext.ID];
            this.materialResources?.SetResources(drawContext.EffectAutoParamSource, ref this.dynamicCBufferOffsets);
        }

        public override bool PassIsAvailable(DrawContext drawContext, int passId)
        {
            return this.materialResources != null && this.materialResources.PassIsAvailable(passId);
        }

        public override void CollectBarriers(DrawContext drawContext, int passId, System.Collections.Generic.List<Common.Graphics.Buffer.Barrier> bufferBarriers, System.Collections.Generic.List<Texture.Barrier> textureBarriers)
        {
            this.materialResources.PassResources[passId].MaterialPassResourceSet.ResourceSet.CollectBarriers(bufferBarriers, textureBarriers);
        }

        public override void Prepare(CommandBuffer commandBuffer, DrawContext drawContext)
        {
            // Changed data is uploaded once and the flag is cleared, so later calls skip the copy
            // until the info is marked dirty again.
            if (this.Info.Dirty)
            {
                // Only CopyLength bytes of Data are written into the first vertex buffer.
                commandBuffer.UpdateBufferData(this.Info.Mesh.VertexBuffers[0].Buffer, this.Info.Data, this.Info.CopyLength);
                this.Info.Dirty = false;
            }
        }

        public override void Render(CommandBuffer commandBuffer, DrawContext drawContext, int passId = 0)
        {
            ref var materialResources = ref this.materialResources.PassResources[passId];

            commandBuffer.SetGraphicsPipelineState(materialResources.Pipeline);

            var resourceSet = materialResources.MaterialPassResourceSet.ResourceSet;
            commandBuffer.SetResourceSet(resourceSet, 0, this.dynamicCBufferOffsets);
            commandBuffer.SetVertexBuffers(this.Info.Mesh.Buffers, this.Info.Mesh.Offsets);

            if (drawContext.MultiviewInstancingCount > 1)
            {
                commandBuffer.DrawInstanced((uint)this.Info.Mesh.ElementCount, 2, (uint)this.Info.Mesh.VertexOffset, 0);
            }
            else
            {
                commandBuffer.Draw((uint)this.Info.Mesh.ElementCount, (uint)this.Info.Mesh.VertexOffset);
            }
        }
    }
}
