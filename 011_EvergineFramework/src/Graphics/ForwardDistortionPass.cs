/*
 * Runs the distortion render pass of the forward render path: when the forward draw context
 * reports the pass available and a framebuffer exists for this pass index, it clears the target
 * color and renders the pass's batches into it, bracketed by a debug marker.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Forward distortion pass.
    /// </summary>
    public class ForwardDistortionPass : RenderPass
    {
        /// <summary>
        /// Clear value of the distortion pass.
        /// </summary>
        private ClearValue distortionPassClearValue;

        /// <summary>
        /// Initializes a new instance of the <see cref="ForwardDistortionPass"/> class.
        /// </summary>
        /// <param name="renderPath">Associated render path.</param>
        /// <param name="passIndex">Pass index.</param>
        public ForwardDistortionPass(ForwardRenderPath renderPath, int passIndex)
            : base("Distortion", passIndex, renderPath)
        {
            // Only the color target is cleared, using byte components (0, 0, 0, 1).
            Color clearColor = new Color((byte)0, (byte)0, (byte)0, (byte)1);
            this.distortionPassClearValue = new ClearValue(ClearFlags.Target, clearColor);
        }

        /// <inheritdoc/>
        public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            var forwardDrawContext = drawContext as ForwardDrawContext;
            if (!forwardDrawContext.DistortionPassIsAvailable)
            {
                return;
            }

            // Without a framebuffer for this pass index nothing is recorded, not even the debug
            // marker.
            FrameBuffer distortionFB = drawContext.GetPassFramebuffer(this.PassIndex);
            if (distortionFB == null)
            {
                return;
            }

            commandBuffer.BeginDebugMarker("DistortionPass");
            var renderPassDesc = new RenderPassDescription(distortionFB, this.distortionPassClearValue);
            this.RenderBatches(drawContext, commandBuffer, ref renderPassDesc);
            commandBuffer.EndDebugMarker();
        }
    }
}
