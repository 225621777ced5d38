/*
 * Final pass of the progressive path: draws the frame's render batches into the pass framebuffer,
 * then closes the frame on the draw context.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;

namespace Typhoon.Features.ProgressiveRendering;

public class DefaultRenderPass :
    RenderPass
{
    public DefaultRenderPass(ProgressiveRenderPath renderPath, int passIndex) :
        base("Default", passIndex, renderPath)
    {
    }

    public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
    {
        var frameBuffer = drawContext.GetPassFramebuffer(PassIndex);
        var progressiveDrawContext = drawContext as ProgressiveDrawContext;

        // ClearValue.None keeps what earlier passes wrote to the framebuffer.
        var renderPassDescription = new RenderPassDescription(
            frameBuffer,
            ClearValue.None);

        this.RenderBatches(drawContext, commandBuffer, ref renderPassDescription);
        progressiveDrawContext.EndFrame();
    }
}
