/*
 * Represents one loaded point cloud for the progressive renderer. Each Draw hands the batcher a
 * RenderBatch describing the cloud's range in the shared point buffers, its fixed world transform,
 * and copies of its label colors and visibility. Setting Labels switches between label and point
 * coloring and rebuilds default colors. Label merges are either recorded through the undo service
 * or queued. Queued merges run on the GPU from the post-render callback, one task per callback,
 * while a per-label generation list is updated to match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;
using Evergine.Mathematics;
using PointCloud.Data;
using Typhoon.Effects;
using Typhoon.Effects.Rendering.Compute;
using Typhoon.Features.MergeLabels;
using Typhoon.Features.Undo;
using Typhoon.Features.UI.Commands;

namespace Typhoon.Features.ProgressiveRendering;

public class PointCloudDrawable :
    Drawable3D
{
    /// <summary>
    /// First global index of this cloud's points in the shared buffers; a batch covers BufferOffset
    /// up to BufferOffset plus CurrentNumPoints.
    /// </summary>
    public uint BufferOffset = uint.MaxValue;
    public uint LoadedPoints;
    public uint DeletedPoints;
    public bool ModifiedCloud;

    internal UInt64 Prime;
    private RenderBatch renderBatch;
    private readonly Queue<MergeLabelsTask> pendingMergesQueue = new();
    private Typhoon.Features.MergeLabels.LabelsMerger labelsMerger;
    [BindService(isRequired: true)]
    private UndoService undoService;

    #region ExposedProperties

    public PointCloudFileInfo PointCloudFileInfo { get; set; }
    public bool IsPointCloudUnloaded => LoadedPoints == 0;
    public bool IsPointCloudLoaded => PointCloudFileInfo?.PointCount == this.LoadedPoints;
    public uint NumPoints => (uint)PointCloudFileInfo?.PointCount;
    public BoundingBox? BoundingBox { get; internal set; }
    public ColorMode CurrentColorMode { get; internal set; }
    /// <summary>
    /// Points still present after deletions, which sets the batch length.
    /// </summary>
    public uint CurrentNumPoints => LoadedPoints - DeletedPoints;
    private string[] labelName = [];
    /// <summary>
    /// A non-empty array switches to label coloring and resets colors, visibility and missing
    /// generation entries; an empty one switches back to per-point color. The value must not be
    /// null, since Count() is called on it.
    /// </summary>
    public string[] Labels
    {
        get
        {
            return labelName;
        }
        set
        {
            this.labelName = value;
            if (this.labelName.Count() > 0)
            {
                CurrentColorMode = ColorMode.Label;
                DefaultLabelsValues();
                if (this.labelsMerger == null)
                    this.labelsMerger = new Typhoon.Features.MergeLabels.LabelsMerger();
            }
            else
            {
                this.CurrentColorMode = ColorMode.Point;
            }
        }
    }

    public Vector4[] LabelsColor { get; private set; }
    public uint[] LabelsVisibility { get; private set; }
    #endregion
    public override void Draw(DrawContext drawContext)
    {
        var progressiveDrawContext = drawContext as ProgressiveDrawContext;

        if (progressiveDrawContext is null)
        {
            return;
        }
        // The batch is refilled every draw from current state, with label fields cleared first so
        // a cloud in point mode carries no earlier colors.
        renderBatch.StartIndex = BufferOffset;
        renderBatch.EndIndex = BufferOffset + CurrentNumPoints;
        renderBatch.WorldMatrix = GetFixedWorldTransform();
        renderBatch.LabelColor = null;
        renderBatch.LabelVisibility = null;
        if (CurrentColorMode == ColorMode.Label)
        {
            // The clones give the batcher copies that later edits to these arrays cannot change
            // before the compute pass reads them.
            renderBatch.LabelColor = (Vector4[])LabelsColor.Clone();
            renderBatch.LabelVisibility = (uint[])LabelsVisibility.Clone();
        }
        else if (LabelsVisibility is not null)
        {
            renderBatch.LabelVisibility = (uint[])LabelsVisibility.Clone();
        }

        progressiveDrawContext.CloudRenderBatcher.AddRenderBatch(renderBatch);
        // The handler removes itself after one merge, so it is registered again on each draw while
        // tasks remain.
        if (this.pendingMergesQueue.Count > 0)
        {
            progressiveDrawContext.OnPostRender += this.OnPostRenderMergeLabels;
        }
    }

    /// <summary>
    /// The file's coordinate fix is multiplied on the left of the entity's world transform;
    /// GetCoordinatesFix returns the fix alone.
    /// </summary>
    public Matrix4x4 GetFixedWorldTransform() =>
        this.PointCloudFileInfo.CoordinateSystemFix * this.Transform.WorldTransform;

    public Matrix4x4 GetCoordinatesFix() => this.PointCloudFileInfo.CoordinateSystemFix;

    /// <summary>
    /// With an undo command, the pair is ordered so fromLabel is the higher index, swapping the two
    /// names to match. For example, merging 2 into 5 becomes merging 5 into 2 with names 2 and 5
    /// exchanged. The task then goes through the undo service. Without an undo command, it is
    /// queued directly with fromLabel's current generation.
    /// </summary>
    internal void MergeLabels(int fromLabel, int toLabel, bool generateUndoCommand)
    {
        if (generateUndoCommand)
        {
            if(fromLabel  < toLabel)
            {
                string tmp = labelName[fromLabel];
                labelName[fromLabel] = labelName[toLabel];
                labelName[toLabel] = tmp;
                int tmpInt = fromLabel;
                fromLabel = toLabel;
                toLabel = tmpInt;
            }
            var mergeTask = new MergeLabelsTask(fromLabel, toLabel, 0, (int)currentLabelGeneration[toLabel] + 1,
                currentLabelGeneration[fromLabel] + 1, BufferOffset, NumPoints);
            undoService.Do(new MergeLabelCommand(this, mergeTask));
        }
        else
        {
            var mergeTask = new MergeLabelsTask(fromLabel, toLabel, 0, 0,
                currentLabelGeneration[fromLabel], BufferOffset, NumPoints);
            pendingMergesQueue.Enqueue(mergeTask);
        }
    }

    /// <summary>
    /// Queues the GPU task and updates the generation list. A merge adds NumGenerations to ToLabel
    /// and removes FromLabel's entry by shifting later ones down; for example, [0,0,0,0] with From
    /// 3, To 1 and one generation becomes [0,1,0]. An undo shifts entries above ToLabel up by one,
    /// takes NumGenerations back from FromLabel and sets ToLabel to NumGenerations minus one.
    /// </summary>
    internal void EnqueueMergeLabelTask(MergeLabelsTask task)
    {
        pendingMergesQueue.Enqueue(task);
        if (task.Undo)
        {
            for (int i = currentLabelGeneration.Count() - 1; i > task.ToLabel; i--)
            {
                currentLabelGeneration[i] = currentLabelGeneration[i - 1];
            }
            currentLabelGeneration[task.FromLabel] -= task.NumGenerations;
            currentLabelGeneration[task.ToLabel] = task.NumGenerations - 1;
        }
        else
        {
            currentLabelGeneration[task.ToLabel] += task.NumGenerations;
            for (int i = task.FromLabel; i < currentLabelGeneration.Count() - 1; i++)
            {
                currentLabelGeneration[i] = currentLabelGeneration[i + 1];
            }
            currentLabelGeneration.RemoveAt(currentLabelGeneration.Count() - 1);
        }
    }

    /// <summary>
    /// One generation counter per label index; merges shrink it, and DefaultLabelsValues only ever
    /// extends it.
    /// </summary>
    private List<uint> currentLabelGeneration = new();

    private void DefaultLabelsValues()
    {
        Color[] defaultColor = [Color.FromHex("#7F4034"),
            Color.FromHex("#7AFFE5"), Color.FromHex("#74E05C"),
            Color.FromHex("#4E64D1"), Color.FromHex("#FF4841"),
            Color.FromHex("#FF9E54"), Color.FromHex("#FFCF7C"),
            Color.FromHex("#A9953C"), Color.FromHex("#E8F55B"),
            Color.FromHex("#6E4B8F"), Color.FromHex("#C78B94"),
            Color.FromHex("#7D8484"), Color.FromHex("#ACD77A"),
            Color.FromHex("#FB3567"), Color.FromHex("#536251")
            ];

        int numLabels = this.labelName.Length;
        this.LabelsColor = new Vector4[numLabels];
        this.LabelsVisibility = new uint[numLabels];
        if (this.currentLabelGeneration == null)
        {
            this.currentLabelGeneration = new();
        }
        if (this.currentLabelGeneration.Count < numLabels)
        {
            this.currentLabelGeneration.AddRange(Enumerable.Repeat((uint)0, numLabels - this.currentLabelGeneration.Count));
        }
        for (int i = 0; i < numLabels; ++i)
        {
            this.LabelsVisibility[i] = 1;
            // The first three labels take the first three colors, and the rest cycle through the
            // remaining twelve; label 15 maps to color 3 and label 14 to color 14.
            int colorIndex = i < 3 ? i : ((i - 3) % (defaultColor.Length - 3) + 3);
            Color color = defaultColor[colorIndex];
            this.LabelsColor[i] = color.ToNumericsVector4();
        }
    }

    /// <summary>
    /// Runs one queued merge with the frame's command buffer, then unsubscribes so the next merge
    /// waits for another Draw to register it.
    /// </summary>
    private void OnPostRenderMergeLabels(DrawContext drawContext, CommandBuffer commandBuffer)
    {
        MergeLabelsTask mergeTask = pendingMergesQueue.Dequeue();
        labelsMerger.MergeLabels(mergeTask, commandBuffer, drawContext as ProgressiveDrawContext);
        drawContext.OnPostRender -= this.OnPostRenderMergeLabels;
    }
}
