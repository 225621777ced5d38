/*
 * Renders the forward path's default pass. It takes this pass's frame buffer from the draw context
 * and hands RenderBatches a render pass description built with the context's clear value.
 */
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Main pass of the forward path: clears the view target and draws its batches.
    /// </summary>
    public class ForwardDefaultPass : RenderPass
    {
        public ForwardDefaultPass(ForwardRenderPath renderPath, int passIndex)
            : base("Default", passIndex, renderPath)
        {
        }

        /// <inheritdoc/>
        public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            FrameBuffer frameBuffer = drawContext.GetPassFramebuffer(this.PassIndex);
            // With no frame buffer for this pass, the pass is skipped before any debug marker is
            // opened.
            if (frameBuffer == null)
            {
                return;
            }

            commandBuffer.BeginDebugMarker(this.Name);
            var renderPassDesc = new RenderPassDescription(frameBuffer, drawContext.ClearValue);
            this.RenderBatches(drawContext, commandBuffer, ref renderPassDesc);
            commandBuffer.EndDebugMarker();
        }
    }
}
