/*
 * Renders the forward path's depth pre-pass. It builds a render pass description from the pass's
 * frame buffer and the context's clear value, and hands it to RenderBatches inside a debug marker
 * named after the pass.
 */
using Evergine.Common.Graphics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Depth pre-pass of the forward path: draws the batches into the pre-pass frame buffer.
    /// </summary>
    public class ForwardZPrePass : RenderPass
    {
        public ForwardZPrePass(ForwardRenderPath renderPath, int passIndex)
            : base("ZPrePass", passIndex, renderPath)
        {
        }

        /// <inheritdoc/>
        public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            // Runs only for a ForwardDrawContext that reports the Z pre-pass as available; any
            // other draw context skips the pass.
            if (!(drawContext is ForwardDrawContext forwardDrawContext) || !forwardDrawContext.ZPrePassIsAvailable)
            {
                return;
            }

            FrameBuffer frameBuffer = drawContext.GetPassFramebuffer(this.PassIndex);
            commandBuffer.BeginDebugMarker(this.Name);
            var renderPassDesc = new RenderPassDescription(frameBuffer, drawContext.ClearValue);
            this.RenderBatches(drawContext, commandBuffer, ref renderPassDesc);
            commandBuffer.EndDebugMarker();
        }
    }
}
