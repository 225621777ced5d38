/*
 * Projects the loaded point clouds into depth and color buffers a slice at a time, so one full
 * sweep of all points is spread over several frames. Each Render call dispatches the depth compute
 * shader over at most PointsToProjectPerFrame points. It walks the batches that the
 * CloudRenderBatcher collected for this frame and resumes at the point index and batch where the
 * previous call stopped. Those two cursors persist across frames, and a render request restarts
 * them only after the current sweep has passed NumPoints. Each dispatch is also cut at a
 * point-buffer boundary, because points are split across buffers of MaxPointsPerBuffer entries.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Typhoon.Effects;
using Typhoon.Effects.Rendering.Compute;

namespace Typhoon.Features.ProgressiveRendering;

public class ComputeDepthPass :
    RenderPass
{
    public ComputeDepthPass(ProgressiveRenderPath renderPath, int passIndex) :
        base(
            "Prepare",
            passIndex,
            renderPath)
    {
        assetsService = Evergine.Framework.Application.Current.Container.Resolve<AssetsService>();
        var effect = assetsService.Load<Effect>(EvergineContent.Effects.Rendering.Compute.ComputeDepth);
        depthPass = new ComputeDepth(effect);
    }
    private readonly AssetsService assetsService;
    private readonly ComputeDepth depthPass;
    /// <summary>
    /// Global index of the next point to project; it survives between frames so the sweep can
    /// resume.
    /// </summary>
    private uint currentIndex;
    private uint processedPointsInThisFrame = 0;
    /// <summary>
    /// Index into CurrentBatch of the batch containing currentIndex, also kept across frames.
    /// </summary>
    private int currentBatchId;
    /// <summary>
    /// Holds a render request raised mid-sweep until the sweep finishes and the cursors can be
    /// reset.
    /// </summary>
    private bool pendingRender = false;
    public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
    {
        var progressiveDrawContext = drawContext as ProgressiveDrawContext;
        if (progressiveDrawContext.PointsBuffers is not null &&
            progressiveDrawContext.NumPoints > 0)
        {
            // The request is OR-ed in so it is not lost when it arrives while a sweep is still
            // running. The reset happens only once currentIndex has reached NumPoints, so the
            // unfinished sweep completes first.
            pendingRender |= progressiveDrawContext.RenderRequired;
            if (pendingRender && currentIndex >= progressiveDrawContext.NumPoints)
            {
                currentBatchId = 0;
                currentIndex = 0;
                pendingRender = false;
            }
            // Clouds removed since the sweep stopped leave fewer batches: it goes on from past the
            // last one.
            currentBatchId = Math.Min(currentBatchId, progressiveDrawContext.CloudRenderBatcher.CurrentBatch.Count);
            // When the cursor sits past the last batch, it steps back to that batch if points
            // remain before its EndIndex. Otherwise the sweep is complete and nothing is
            // dispatched this frame.
            if (currentBatchId >= progressiveDrawContext.CloudRenderBatcher.CurrentBatch.Count)
            {
                if (currentIndex < progressiveDrawContext.CloudRenderBatcher.CurrentBatch[currentBatchId - 1].EndIndex)
                {
                    currentBatchId--;
                }
                else
                {
                    return;
                }
            }

            processedPointsInThisFrame = 0;

            // The label carries the starting index so the profiler can pair it with the matching
            // End stamp.
            progressiveDrawContext.Profiler?
                .Stamp(
                    commandBuffer,
                    $"ComputeDepth{currentIndex}.Begin");


            commandBuffer.BeginDebugMarker("ComputeDepthPass");
            // Stops when the frame budget is spent or every point has been projected; the cursors
            // then hold the resume position.
            while (processedPointsInThisFrame < progressiveDrawContext.PointsToProjectPerFrame && currentIndex < progressiveDrawContext.NumPoints)
            {
                if (currentBatchId >= progressiveDrawContext.CloudRenderBatcher.CurrentBatch.Count)
                {
                    if (currentIndex < progressiveDrawContext.CloudRenderBatcher.CurrentBatch[currentBatchId - 1].EndIndex)
                        currentBatchId--;
                }
                var batch = progressiveDrawContext.CloudRenderBatcher.CurrentBatch[currentBatchId];
                // Jumps over any gap between the previous batch's end and this batch's start, so
                // points outside a batch are not dispatched.
                currentIndex = Math.Max(currentIndex, batch.StartIndex);
                Evergine.Mathematics.Matrix4x4 worldMatrix = batch.WorldMatrix;

                // Points left in this batch, capped by the remaining budget. For example, a batch
                // ending at 1000 with the cursor at 900 and 500 of budget left gives 100.
                uint pointsToProcessInThisBatch =
                    Math.Min(
                        batch.EndIndex - currentIndex,
                        progressiveDrawContext.PointsToProjectPerFrame - processedPointsInThisFrame);
                // With MaxPointsPerBuffer of 1,000,000 and currentIndex 2,500,000, this selects
                // buffer 2 and relativeIndex 500,000.
                uint bufferIndex =
                    currentIndex / progressiveDrawContext.MaxPointsPerBuffer;

                uint relativeIndex =
                    currentIndex % progressiveDrawContext.MaxPointsPerBuffer;

                // A single dispatch reads from one point buffer, so the count is also cut at that
                // buffer's end; the rest is handled by the next loop iteration.
                pointsToProcessInThisBatch =
                    Math.Min(
                        pointsToProcessInThisBatch,
                        progressiveDrawContext.MaxPointsPerBuffer - relativeIndex);

                depthPass.ParamsBuffer_NumPoints = pointsToProcessInThisBatch;
                depthPass.ParamsBuffer_Offset = relativeIndex;
                depthPass.ParamsBuffer_BufferOffset = currentIndex;
                depthPass.ParamsBuffer_Near = progressiveDrawContext.Camera.NearPlane;
                depthPass.ParamsBuffer_Far = progressiveDrawContext.Camera.FarPlane;
                depthPass.ParamsBuffer_ScreenSize = new Evergine.Mathematics.UInt2(progressiveDrawContext.Camera.Display.Width, progressiveDrawContext.Camera.Display.Height);
                depthPass.ParamsBuffer_WorldViewProj = Evergine.Mathematics.Matrix4x4.Multiply(worldMatrix, progressiveDrawContext.ViewProjection);
                depthPass.ParamsBuffer_WorldMatrix = worldMatrix;
                depthPass.ParamsBuffer_MinLimitBox = progressiveDrawContext.MinLimitBox;
                depthPass.ParamsBuffer_MaxLimitBox = progressiveDrawContext.MaxLimitBox;
                depthPass.ParamsBuffer_CurrentSelectionId = progressiveDrawContext.CurrentSelectionId;
                depthPass.ParamsBuffer_MinSelectionCube = progressiveDrawContext.MinSelectionCube;
                depthPass.ParamsBuffer_MaxSelectionCube = progressiveDrawContext.MaxSelectionCube;
                depthPass.ParamsBuffer_SelectionSquaredRadius = progressiveDrawContext.SelectionSphereRadius;
                depthPass.ParamsBuffer_SelectionSpherePos = progressiveDrawContext.SelectionSpherePosition;
                depthPass.ParamsBuffer_SelectionColor = progressiveDrawContext.SelectionColor;
                depthPass.ParamsBuffer_PreviewSelectionColor = progressiveDrawContext.PreviewSelectionColor;
                depthPass.DepthBuffer = progressiveDrawContext.DepthBuffer;
                depthPass.CurrentFrameReprojectBuffer = progressiveDrawContext.CurrentReprojectBuffer;
                depthPass.RGBuffer = progressiveDrawContext.RedGreenColorBuffer;
                depthPass.BSBuffer = progressiveDrawContext.BlueAndSamplesBuffer;
                depthPass.PointBuffer = progressiveDrawContext.PointsBuffers[(int)bufferIndex];

                // Label buffers are uploaded and bound only for batches that carry label data;
                // otherwise whatever was bound for an earlier batch stays assigned.
                if (batch.LabelColor is not null)
                {
                    commandBuffer.UpdateBufferData<Evergine.Mathematics.Vector4>(progressiveDrawContext.LabelsColorBuffer, batch.LabelColor);
                    depthPass.ColorLabelBuffer = progressiveDrawContext.LabelsColorBuffer;
                }
                if (batch.LabelVisibility is not null)
                {
                    commandBuffer.UpdateBufferData<uint>(progressiveDrawContext.LabelsVisibilityBuffer, batch.LabelVisibility);
                    depthPass.VisibilityLabelBuffer = progressiveDrawContext.LabelsVisibilityBuffer;
                }
                // The directive set chooses the shader variant per batch, so color mode and label
                // handling can differ between clouds in the same frame.
                depthPass.ActiveDirectivesNames = [
                        batch.RenderColorDirective,
                        progressiveDrawContext.LimitBoxActiveDirective,
                        progressiveDrawContext.SelectionColorDirective,
                        batch.HasLabelsDirective,
                        progressiveDrawContext.PreviewSelectionModeDirectiveName
                    ];
                depthPass.Run1D(commandBuffer, pointsToProcessInThisBatch, progressiveDrawContext.GroupSize, "Default");

                currentIndex += pointsToProcessInThisBatch;
                processedPointsInThisFrame += pointsToProcessInThisBatch;
                // The batch advances only when it is fully consumed; a batch cut by the budget or
                // a buffer boundary is resumed on the next iteration or frame.
                if (currentIndex == batch.EndIndex)
                {
                    currentBatchId++;
                }
            }
            commandBuffer.EndDebugMarker();

            // Subtracting this frame's count recovers the index used in the Begin label when the
            // sweep was contiguous, so the two stamps form one interval.
            progressiveDrawContext.Profiler?
                .Stamp(
                    commandBuffer,
                    $"ComputeDepth{currentIndex - processedPointsInThisFrame}.End");
        }
    }
}
