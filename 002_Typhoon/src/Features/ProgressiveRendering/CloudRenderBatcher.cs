using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Mathematics;

namespace Typhoon.Features.ProgressiveRendering;

/// <summary>
/// Collects the clouds drawn in a frame. The passes of the frame read <see cref="CurrentBatch"/>;
/// at the end of the frame it becomes <see cref="PreviousBatch"/>, and a difference between the
/// two asks for a new render.
/// </summary>
public class CloudRenderBatcher
{
    public List<RenderBatch> CurrentBatch { get; private set; } = new List<RenderBatch>();

    public List<RenderBatch> PreviousBatch { get; private set; } = new List<RenderBatch>();

    /// <summary>
    /// The end of the point range used by the clouds of this frame.
    /// </summary>
    public uint RenderBatchEndIndex => this.CurrentBatch.Count == 0 ? 0 : this.CurrentBatch.Max(b => b.EndIndex);

    public void AddRenderBatch(RenderBatch batch)
    {
        this.CurrentBatch.Add(batch);
    }

    /// <summary>
    /// True when the clouds of this frame differ from the previous frame's (added, removed, moved,
    /// resized or with other label colours or visibility).
    /// </summary>
    public bool RenderRequired()
    {
        if (this.CurrentBatch.Count != this.PreviousBatch.Count)
        {
            return true;
        }

        for (int i = 0; i < this.CurrentBatch.Count; i++)
        {
            var current = this.CurrentBatch[i];
            var previous = this.PreviousBatch[i];
            if (current.StartIndex != previous.StartIndex ||
                current.EndIndex != previous.EndIndex ||
                current.WorldMatrix != previous.WorldMatrix ||
                !SameItems(current.LabelColor, previous.LabelColor) ||
                !SameItems(current.LabelVisibility, previous.LabelVisibility))
            {
                return true;
            }
        }

        return false;
    }

    public void EndRenderBatching()
    {
        this.PreviousBatch = this.CurrentBatch;
        this.CurrentBatch = new List<RenderBatch>();
    }

    /// <summary>
    /// The clouds of this frame as the shader reads them; the labels of each cloud follow those of
    /// the previous clouds in the flat label arrays.
    /// </summary>
    public CloudData[] GetCloudData()
    {
        var result = new CloudData[this.CurrentBatch.Count];
        uint labelOffset = 0;
        for (int i = 0; i < result.Length; i++)
        {
            var batch = this.CurrentBatch[i];
            result[i] = new CloudData
            {
                StartIndex = batch.StartIndex,
                EndIndex = batch.EndIndex,
                LabelOffset = labelOffset,
                UseLabelColor = batch.LabelColor != null ? 1u : 0u,
                WorldMatrix = batch.WorldMatrix,
            };
            labelOffset += batch.LabelCount;
        }

        return result;
    }

    public Vector4[] GetLabelColors(uint totalNumLabels) => this.Flatten(totalNumLabels, b => b.LabelColor);

    public uint[] GetLabelVisibility(uint totalNumLabels) => this.Flatten(totalNumLabels, b => b.LabelVisibility);

    private static bool SameItems<T>(T[] a, T[] b) => a == b || (a != null && b != null && a.SequenceEqual(b));

    private T[] Flatten<T>(uint totalNumLabels, Func<RenderBatch, T[]> values)
    {
        var result = new T[totalNumLabels];
        uint offset = 0;
        foreach (var batch in this.CurrentBatch)
        {
            var items = values(batch);
            if (items != null)
            {
                Array.Copy(items, 0, result, offset, Math.Min(items.Length, (int)batch.LabelCount));
            }

            offset += batch.LabelCount;
        }

        return result;
    }
}
