using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Graphics.Effects;
using Evergine.Framework.Services;
using Typhoon.Effects;
using Typhoon.Features.ProgressiveRendering;

namespace Typhoon.Features.MergeLabels;

/// <summary>
/// Class that defines a merge labels task.
/// </summary>
public struct MergeLabelsTask
{
    /// <summary>
    /// Start index.
    /// </summary>
    public readonly uint StartIndex;

    /// <summary>
    /// Number of points.
    /// </summary>
    public readonly uint NumPoints;

    /// <summary>
    /// Number of generations.
    /// </summary>
    public readonly uint NumGenerations;

    /// <summary>
    /// From label.
    /// </summary>
    public int FromLabel;

    /// <summary>
    /// To label.
    /// </summary>
    public int ToLabel;

    /// <summary>
    /// From generation.
    /// </summary>
    public int FromGeneration;

    /// <summary>
    /// To generation.
    /// </summary>
    public int ToGeneration;

    /// <summary>
    /// Undo mode.
    /// </summary>
    public bool Undo;

    /// <summary>
    /// Initializes a new instance of the <see cref="MergeLabelsTask"/> struct.
    /// </summary>
    /// <param name="fromLabel">From label.</param>
    /// <param name="toLabel">To label.</param>
    /// <param name="fromGeneration">From generation.</param>
    /// <param name="toGeneration">To generation.</param>
    /// <param name="numGenerations">Number of generations.</param>
    /// <param name="startIndex">Start index.</param>
    /// <param name="numPoints">Number of points.</param>
    public MergeLabelsTask(int fromLabel, int toLabel, int fromGeneration, int toGeneration, uint numGenerations, uint startIndex, uint numPoints)
    {
        this.Undo = false;
        this.FromLabel = fromLabel;
        this.ToLabel = toLabel;
        this.StartIndex = startIndex;
        this.NumPoints = numPoints;
        this.FromGeneration = fromGeneration;
        this.ToGeneration = toGeneration;
        this.NumGenerations = numGenerations;
    }

    /// <summary>
    /// Swap From and To values if undoing.
    /// </summary>
    /// <param name="toUndo">Whether the task will be undone or not.</param>
    public void Swap(bool toUndo)
    {
        // Idempotent: calling with the current mode does nothing, so repeated undo or redo calls
        // do not flip the labels back.
        if (toUndo == this.Undo)
        {
            return;
        }

        var msAux = this.FromLabel;
        this.FromLabel = this.ToLabel;
        this.ToLabel = msAux;

        msAux = this.FromGeneration;
        this.FromGeneration = this.ToGeneration;
        this.ToGeneration = msAux;

        // Tracks which direction From and To currently hold, so the next Swap knows whether to
        // exchange them.
        this.Undo = !this.Undo;
    }
}

/// <summary>
/// Labels merger.
/// </summary>
public class LabelsMerger
{
    private const uint GroupSize = 1024;
    /// <summary>
    /// The largest group count per dimension times the group size, the most threads one 1D dispatch
    /// can cover.
    /// </summary>
    private const uint MaxNumThreadsToLaunch = 67107840u; // 65535 * 1024

    private MergeLabelsEffect mergeLabelsEffect;

    /// <summary>
    /// Initializes a new instance of the <see cref="LabelsMerger"/> class.
    /// </summary>
    public LabelsMerger()
    {
        AssetsService asssetsService = Application.Current.Container.Resolve<AssetsService>();
        Effect mergeLabelsEffect = asssetsService.Load<Effect>(EvergineContent.Effects.MergeLabelsEffect, createInstance: true);
        this.mergeLabelsEffect = new MergeLabelsEffect(mergeLabelsEffect);
    }

    /// <summary>
    /// Execute merge task.
    /// </summary>
    /// <param name="task">Merge labels task.</param>
    /// <param name="commandBuffer"> Command buffer.</param>
    /// <param name="context">Progressive draw context.</param>
    public void MergeLabels(MergeLabelsTask task, CommandBuffer commandBuffer, ProgressiveDrawContext context)
    {
        // Point buffers are bound once and shared by every chunked dispatch below.
        context.BindPointBuffers(this.mergeLabelsEffect);

        // Negative labels or generations wrap to large unsigned values here.
        this.mergeLabelsEffect.ParamsBuffer_FromLabel = (uint)task.FromLabel;
        this.mergeLabelsEffect.ParamsBuffer_ToLabel = (uint)task.ToLabel;
        this.mergeLabelsEffect.ParamsBuffer_FromGeneration = (uint)task.FromGeneration;
        this.mergeLabelsEffect.ParamsBuffer_ToGeneration = (uint)task.ToGeneration;

        // Last generation number for the To and From labels
        // Get the LAST from and to generations, that is, the maximum value from both.
        // Generations should be previously incremented.
        this.mergeLabelsEffect.ParamsBuffer_LastFromGeneration = (uint)task.FromGeneration + task.NumGenerations;
        this.mergeLabelsEffect.ParamsBuffer_LastToGeneration = (uint)task.ToGeneration + task.NumGenerations;

        // Active/Non-active merge
        this.mergeLabelsEffect.ActiveDirectivesNames = task.Undo ? new string[] { "UNDO" } : new string[] { "DO" };

        // Divide the dispatch in chunks, due to the D3D11 dispatch size limit.
        uint dispatchOffset = 0;
        // Each pass handles at most MaxNumThreadsToLaunch points; e.g. 100,000,000 points run as
        // 67,107,840 then 32,892,160.
        while (dispatchOffset < task.NumPoints)
        {
            this.mergeLabelsEffect.ParamsBuffer_Offset = task.StartIndex + dispatchOffset;
            // This is the exclusive end index of the whole range, not the chunk size, so threads
            // past it stay idle.
            this.mergeLabelsEffect.ParamsBuffer_NumPoints = task.NumPoints + task.StartIndex;
            uint numThreadsInDispatch = Math.Min(task.NumPoints - dispatchOffset, MaxNumThreadsToLaunch);

            this.mergeLabelsEffect.Run1D(commandBuffer, numThreadsInDispatch, GroupSize);

            dispatchOffset += numThreadsInDispatch;
        }

        // Requests a redraw so the progressive passes show the new labels.
        context.RequestRender();
    }
}
