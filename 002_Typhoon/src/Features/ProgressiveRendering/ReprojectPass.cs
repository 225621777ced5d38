/*
 * Runs a compute pass with one thread per screen pixel. The pass reads the previous frame's
 * reprojection buffer and writes the current one, using the depth buffer, point buffers, camera
 * matrices, limit box and selection parameters. Before dispatching, it uploads the per-cloud data
 * and, when any labels exist, per-label colors and visibility. It does nothing unless the context
 * has point buffers, a render has been requested and the batcher returns at least one cloud.
 */
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using Typhoon.Effects.Rendering.Compute;

namespace Typhoon.Features.ProgressiveRendering;

/// <summary>
/// Re-project point from last frame and colorize.
/// </summary>
internal class ReprojectPass : RenderPass
{
    private AssetsService assetsService;
    private ReprojectDepth reprojectDepth;

    /// <summary>
    /// Initializes a new instance of the <see cref="ReprojectPass"/> class.
    /// </summary>
    /// <param name="renderPath">Render path.</param>
    /// <param name="passIndex">Pass index.</param>
    public ReprojectPass(ProgressiveRenderPath renderPath, int passIndex)
        : base("ReprojectPass", passIndex, renderPath)
    {
        this.assetsService = Application.Current.Container.Resolve<AssetsService>();
        Effect effect = this.assetsService.Load<Effect>(EvergineContent.Effects.Rendering.Compute.ReprojectDepth, createInstance: true);
        this.reprojectDepth = new ReprojectDepth(effect);
    }

    /// <inheritdoc/>
    public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
    {
        // Render relies on the draw context being a ProgressiveDrawContext for all of the buffers
        // read below.
        var context = drawContext as ProgressiveDrawContext;

        if (context.PointsBuffers == null || !context.RenderRequired)
        {
            return;
        }

        // Sets the dispatch size, so a 1920×1080 display launches 2,073,600 threads.
        uint numPixels = context.Camera.Display.Width * context.Camera.Display.Height;

        var batches = context.CloudRenderBatcher.GetCloudData();

        if (batches == null || batches.Length == 0)
        {
            return;
        }

        commandBuffer.BeginDebugMarker("ReprojectPoints");
        context.Profiler?.Stamp(commandBuffer, "Reproject.Begin");

        // Every buffer and parameter is assigned before Run1D, because the dispatch uses whatever
        // the effect holds at that moment.
        this.reprojectDepth.DepthBuffer = context.DepthBuffer;

        context.BindPointBuffers(this.reprojectDepth);
        this.reprojectDepth.PrevFrameReprojectBuffer = context.PreviousReprojectBuffer;
        this.reprojectDepth.CurrentFrameReprojectBuffer = context.CurrentReprojectBuffer;

        this.reprojectDepth.ParamsBuffer_ScreenSize = new UInt2(context.Camera.Display.Width, context.Camera.Display.Height);
        this.reprojectDepth.ParamsBuffer_ViewProj = context.ViewProjection;
        this.reprojectDepth.ParamsBuffer_NumPixels = numPixels;
        this.reprojectDepth.ParamsBuffer_NumPoints = context.NumPoints;
        this.reprojectDepth.ParamsBuffer_Near = context.Camera.NearPlane;
        this.reprojectDepth.ParamsBuffer_Far = context.Camera.FarPlane;

        this.reprojectDepth.ParamsBuffer_MinLimitBox = context.MinLimitBox;
        this.reprojectDepth.ParamsBuffer_MaxLimitBox = context.MaxLimitBox;

        this.reprojectDepth.ParamsBuffer_CurrentSelectionId = context.CurrentSelectionId;
        this.reprojectDepth.ParamsBuffer_MinSelectionCube = context.MinSelectionCube;
        this.reprojectDepth.ParamsBuffer_MaxSelectionCube = context.MaxSelectionCube;
        this.reprojectDepth.ParamsBuffer_SelectionSpherePos = context.SelectionSpherePosition;
        this.reprojectDepth.ParamsBuffer_SelectionSquaredRadius = context.SelectionSphereRadius;
        this.reprojectDepth.ParamsBuffer_SelectionColor = context.SelectionColor;
        this.reprojectDepth.ParamsBuffer_PreviewSelectionColor = context.PreviewSelectionColor;

        this.reprojectDepth.RGBuffer = context.RedGreenColorBuffer;
        this.reprojectDepth.BSBuffer = context.BlueAndSamplesBuffer;

        // Writes the batcher's cloud array into the GPU buffer, and NumCloudData below tells the
        // shader how many entries are valid.
        commandBuffer.UpdateBufferData(context.CloudDataBuffer, batches);

        uint totalNumLabels = 0;

        // Label counts from all batches are summed, so the color and visibility arrays cover every
        // label across clouds. For example, batches with 3 and 5 labels request 8 entries.
        foreach (var batch in context.CloudRenderBatcher.CurrentBatch)
        {
            totalNumLabels += batch.LabelCount;
        }

        // With zero labels, nothing is uploaded and the label buffer bindings are not assigned in
        // this call.
        if (totalNumLabels > 0)
        {
            var labelColors = context.CloudRenderBatcher.GetLabelColors(totalNumLabels);
            commandBuffer.UpdateBufferData(context.LabelsColorBuffer, labelColors);

            var labelVisibility = context.CloudRenderBatcher.GetLabelVisibility(totalNumLabels);
            commandBuffer.UpdateBufferData(context.LabelsVisibilityBuffer, labelVisibility);

            this.reprojectDepth.VisibilityLabelBuffer = context.LabelsVisibilityBuffer;
            this.reprojectDepth.ColorLabelBuffer = context.LabelsColorBuffer;
        }

        this.reprojectDepth.ParamsBuffer_NumCloudData = (uint)batches.Length;
        this.reprojectDepth.CloudDataBuffer = context.CloudDataBuffer;

        // Picks the shader variant from the context's current limit-box and selection-color
        // directives.
        this.reprojectDepth.ActiveDirectivesNames = new string[] { context.LimitBoxActiveDirective, context.SelectionColorDirective };

        // Threads run in groups of the context's GroupSize.
        this.reprojectDepth.Run1D(commandBuffer, numPixels, context.GroupSize);

        // The profiler is optional, and the End stamp and debug marker close the pair opened at
        // the start of the pass.
        context.Profiler?.Stamp(commandBuffer, "Reproject.End");
        commandBuffer.EndDebugMarker();
    }
}
