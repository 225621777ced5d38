/*
 * Light render path with a single pass, named "Shadow" at index 0. The pass draws the batches of a
 * light draw context into that context's frame buffer, using the context's clear value.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Light render path that draws the shadow casters of a light into its shadow map slot.
    /// </summary>
    public class ShadowRenderPath : LightRenderPath
    {
        public ShadowRenderPath(RenderManager renderManager)
            : base(renderManager)
        {
            this.Passes = new RenderPass[]
            {
                new ShadowPass(this),
            };
        }

        /// <inheritdoc/>
        protected override void Render(LightDrawContext drawContext, CommandBuffer commandBuffer)
        {
            // Runs the one-element pass array built in the constructor.
            this.RenderPasses(drawContext, commandBuffer);
        }

        private class ShadowPass : RenderPass
        {
            public ShadowPass(RenderPath renderPath)
                : base("Shadow", 0, renderPath)
            {
            }

            public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
            {
                FrameBuffer frameBuffer = drawContext.FrameBuffer;
                // Without a frame buffer there is no target for this light, so the pass records no
                // commands.
                if (frameBuffer == null)
                {
                    return;
                }

                // The render pass description takes its target and clear value from the draw
                // context. RenderBatches records the batches against it.
                var renderPassDesc = new RenderPassDescription(frameBuffer, drawContext.ClearValue);
                this.RenderBatches(drawContext, commandBuffer, ref renderPassDesc);
            }
        }
    }
}
