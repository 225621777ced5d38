using System;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Mathematics;
using Microsoft.Extensions.Logging;
using Typhoon.Effects.Selection;
using Typhoon.Features.ProgressiveRendering;
using Typhoon.Features.Undo;

namespace Typhoon.Features.PointSelection;

/// <summary>
/// This class represents a command for deleting points from the point cloud.
/// It implements the IUndoCommand interface.
/// </summary>
internal class DeletePointsCommand : IUndoCommand
{
    private const uint GroupSize = 1024;
    /// <summary>
    /// This is a whole multiple of GroupSize (65,535 × 1024), so every full chunk fills its thread
    /// groups exactly.
    /// </summary>
    private const uint MaxNumThreadsToLaunch = 67107840;

    /// <summary>
    /// The context in which the points are drawn.
    /// </summary>
    private readonly ProgressiveDrawContext drawContext;

    /// <summary>
    /// The logger used for logging messages.
    /// </summary>
    private readonly ILogger logger;

    /// <summary>
    /// The range of the selected points to delete.
    /// </summary>
    private uint selectionRangeStart;
    private uint selectionRangeEnd;

    /// <summary>
    /// The deletion gpu operation.
    /// </summary>
    private readonly OperationInPoints operationInPoints;

    private readonly Typhoon.Effects.Selection.GaussianSplatting.OperationInSplats operationInSplats;
    private readonly SceneEntitiesManager entityManager;

    /// <summary>
    /// Initializes a new instance of the <see cref="DeletePointsCommand"/> class.
    /// </summary>
    /// <param name="drawContext">The context in which the points are drawn.</param>
    /// <param name="operationInPoints">The operation to delete points from the point cloud.</param>
    /// <param name="logger">The logger used for logging messages.</param>
    public DeletePointsCommand(
        ProgressiveDrawContext drawContext,
        OperationInPoints operationInPoints,
        Typhoon.Effects.Selection.GaussianSplatting.OperationInSplats operationInSplats,
        SceneEntitiesManager entityManager,
        ILogger logger)
    {
        this.drawContext = drawContext;
        this.operationInPoints = operationInPoints;
        this.operationInSplats = operationInSplats;
        this.entityManager = entityManager;
        this.logger = logger;
    }

    /// <summary>
    /// Executes the command by deleting the specified points from the point cloud.
    /// </summary>
    public void Do()
    {
        // swap the selection and deletion gen of the selected points
        this.selectionRangeStart = this.drawContext.CurrentDeletionId;
        // This captures the generation range before CurrentDeletionId is moved forward. Undo
        // restores exactly these two values, and the shader uses them as the first and last
        // generations to act on.
        this.selectionRangeEnd = this.drawContext.CurrentSelectionId;

        // Once the deletion id is advanced to the selection id, every generation up to the current
        // selection counts as deleted.
        this.drawContext.CurrentDeletionId = this.drawContext.CurrentSelectionId;

        // set the delete directive
        this.operationInPoints.ActiveDirectivesNames = ["DELETE"];
        this.operationInSplats.ActiveDirectivesNames = ["DELETE"];

        // apply the operation to the point cloud
        this.drawContext.OnPostRender += this.ApplyOperationOnPoints;
        this.logger.LogInformation("Deleting points from Gen {Start} to Gen {End}.", this.selectionRangeStart, this.selectionRangeEnd);
    }

    /// <summary>
    /// Undoes the deletion of points from the point cloud.
    /// </summary>
    public void Undo()
    {
        // restore the selection and deletion gen of the selected points
        this.drawContext.CurrentDeletionId = this.selectionRangeStart;
        this.drawContext.CurrentSelectionId = this.selectionRangeEnd;

        // set the delete recover directive
        this.operationInPoints.ActiveDirectivesNames = ["RECOVER"];
        this.operationInSplats.ActiveDirectivesNames = ["RECOVER"];

        // apply the operation to the point cloud
        this.drawContext.OnPostRender += this.ApplyOperationOnPoints;

        // request new render
        this.drawContext.RequestRender(true);
        this.logger.LogInformation("Recovering deleted points from Gen {Start} to Gen {End}.", this.selectionRangeStart, this.selectionRangeEnd);
    }

    /// <summary>
    /// Applies the deletion operation on the point cloud.
    /// </summary>
    /// <param name="context">The context in which the points are drawn.</param>
    /// <param name="commandBuffer">The command buffer used for drawing.</param>
    private void ApplyOperationOnPoints(DrawContext context, CommandBuffer commandBuffer)
    {
        // This assumes the handler is only attached to a ProgressiveDrawContext. Any other context
        // would give null here.
        var currentContext = context as ProgressiveDrawContext;
        this.SetupShader(currentContext);

        // operate with the point clouds
        commandBuffer.BeginDebugMarker("Deleting selected points");
        foreach (var cloud in currentContext.CloudRenderBatcher.PreviousBatch)
        {
            // Large clouds are split into several dispatches because one dispatch can launch at
            // most MaxNumThreadsToLaunch threads. Each pass moves the offset forward by that
            // stride.
            for (uint i = cloud.StartIndex; i < cloud.EndIndex; i += MaxNumThreadsToLaunch)
            {
                // The last chunk may be shorter than the stride, so only the remaining point count
                // is launched. With a range of 100,000,000 points starting at 0, the first
                // dispatch covers 67,107,840 threads and the second covers 32,892,160.
                uint numThreads = Math.Min(cloud.EndIndex - i, MaxNumThreadsToLaunch);
                // NumPoints is the end index of the batch, not its length. The shader bounds its
                // work against the absolute end, with Offset marking where this dispatch starts.
                this.operationInPoints.ParamsBuffer_NumPoints = cloud.EndIndex;
                this.operationInPoints.ParamsBuffer_Offset = i;
                this.operationInPoints.Run1D(commandBuffer, numThreads, GroupSize);
            }
        }

        commandBuffer.EndDebugMarker();

        // operate with the gaussian splats
        commandBuffer.BeginDebugMarker("Deleting selected splats");
        foreach (var entity in entityManager.GetGaussianSplatsEntities())
        {
            var splat = entity.FindComponent<Evergine.GaussianSplatting.GSplatMesh>()!.GSplatScene!;
            this.operationInSplats.SelectionTexture = splat.SelectionTexture;
            this.operationInSplats.PerObject_NumSplats = (uint)splat.NumSplats;
            this.operationInSplats.PerObject_TextureWidth = (uint)splat.TextureSize.Width;
            // Splats use the same generation range as the points, so both data kinds are deleted
            // or recovered together.
            this.operationInSplats.PerObject_FirstSelectionGen = this.selectionRangeStart;
            this.operationInSplats.PerObject_LastSelectionGen = this.selectionRangeEnd;
            // The splat scene is given the current selection id so its own selection state stays
            // consistent with the draw context after the operation.
            splat.CurrentSelectionID = this.drawContext.CurrentSelectionId;
            this.operationInSplats.Run1D(commandBuffer, (uint)splat.NumSplats, GroupSize);
        }

        commandBuffer.EndDebugMarker();

        // remove the event after it has been executed to avoid re-applying it in the next frame
        this.drawContext.OnPostRender -= this.ApplyOperationOnPoints;

        // request new progress render
        this.drawContext.RequestRender(true);
    }

    /// <summary>
    /// Sets up the shader with the necessary bind buffers and parameters for the deletion operation.
    /// </summary>
    /// <param name="context">The context in which the points are drawn.</param>
    private void SetupShader(ProgressiveDrawContext context)
    {
        // bind buffers
        context.BindPointBuffers(this.operationInPoints);

        // set parameters
        this.operationInPoints.ParamsBuffer_FirstSelectionGen = this.selectionRangeStart;
        this.operationInPoints.ParamsBuffer_LastSelectionGen = this.selectionRangeEnd;
    }
}
