/*
 * Runs the CopyToTexture compute shader over every screen pixel, reading the red/green and
 * blue/samples accumulation buffers and the point depth buffer, and writing the colour texture and
 * the writable depth texture. It is skipped until the depth buffer and colour texture exist, and
 * when there are no points. Unlike the clearing pass, it does not check RenderRequired, so the
 * image is composed again on every frame that has points.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Typhoon.Effects.Rendering.Compute;

namespace Typhoon.Features.ProgressiveRendering;

/// <summary>
/// Writes the accumulated point colours and depths into the colour texture and the writable depth
/// texture, before the default pass draws the meshes over them.
/// </summary>
public class ComposeImagePass :
    RenderPass
{
    private readonly CopyToTexture copyToTexture;

    public ComposeImagePass(ProgressiveRenderPath renderPath, int passIndex) :
        base("ComposeImage", passIndex, renderPath)
    {
        var assetsService = Evergine.Framework.Application.Current.Container.Resolve<AssetsService>();
        this.copyToTexture = new CopyToTexture(assetsService.Load<Effect>(EvergineContent.Effects.Rendering.Compute.CopyToTexture));
    }

    public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
    {
        var context = drawContext as ProgressiveDrawContext;
        if (context.DepthBuffer == null || context.ColorTexture == null || context.NumPoints == 0)
        {
            return;
        }

        // For a 1920×1080 display, NumPixels is 2,073,600 and Run2D dispatches over a 1920 by 1080
        // grid.
        uint width = context.Camera.Display.Width;
        uint height = context.Camera.Display.Height;

        commandBuffer.BeginDebugMarker("ComposeImage");
        this.copyToTexture.ParamsBuffer_ScreenSize = new UInt2(width, height);
        this.copyToTexture.ParamsBuffer_NumPixels = width * height;
        // Pixel size and the camera's near and far planes go to the shader together with the
        // buffers.
        this.copyToTexture.ParamsBuffer_PixelSize = context.PixelSize;
        this.copyToTexture.ParamsBuffer_Near = context.Camera.NearPlane;
        this.copyToTexture.ParamsBuffer_Far = context.Camera.FarPlane;
        this.copyToTexture.RGBuffer = context.RedGreenColorBuffer;
        this.copyToTexture.BSBuffer = context.BlueAndSamplesBuffer;
        this.copyToTexture.DepthBuffer = context.DepthBuffer;
        this.copyToTexture.Output = context.ColorTexture;
        this.copyToTexture.WritableDepthTexture = context.WriteableDepthTexture;
        this.copyToTexture.Run2D(commandBuffer, width, height);
        commandBuffer.EndDebugMarker();
    }
}
