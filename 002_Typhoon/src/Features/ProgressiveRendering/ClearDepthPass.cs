using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Typhoon.Effects.Rendering.Compute;

namespace Typhoon.Features.ProgressiveRendering;

/// <summary>
/// First pass of a frame: when a new render is required, the reproject buffers swap roles and the
/// depth and colour accumulation buffers are cleared, so the sweep over the points starts again.
/// </summary>
public class ClearDepthPass :
    RenderPass
{
    private readonly ClearDepth clearDepth;

    public ClearDepthPass(ProgressiveRenderPath renderPath, int passIndex) :
        base("ClearDepth", passIndex, renderPath)
    {
        var assetsService = Evergine.Framework.Application.Current.Container.Resolve<AssetsService>();
        this.clearDepth = new ClearDepth(assetsService.Load<Effect>(EvergineContent.Effects.Rendering.Compute.ClearDepth));
    }

    public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
    {
        var context = drawContext as ProgressiveDrawContext;
        if (context.DepthBuffer == null || !context.RenderRequired)
        {
            return;
        }

        context.RotateReprojectBuffers();

        uint numPixels = context.Camera.Display.Width * context.Camera.Display.Height;
        commandBuffer.BeginDebugMarker("ClearDepth");
        this.clearDepth.ParamsBuffer_NumPixels = numPixels;
        this.clearDepth.DepthBuffer = context.DepthBuffer;
        this.clearDepth.CurrentFrameReprojectBuffer = context.CurrentReprojectBuffer;
        this.clearDepth.RGBuffer = context.RedGreenColorBuffer;
        this.clearDepth.BSBuffer = context.BlueAndSamplesBuffer;
        this.clearDepth.Run1D(commandBuffer, numPixels, context.GroupSize);
        commandBuffer.EndDebugMarker();
    }
}
