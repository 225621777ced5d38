/*
 * Measures GPU time inside a frame with timestamp queries. Stamp records a labeled timestamp into
 * the next query slot. EndFrame reads all slots back and turns them into per-stamp samples and
 * Begin/End intervals, and BeginFrame clears everything for the next frame. Calls must go
 * BeginFrame, then any number of Stamp calls, then EndFrame; after EndFrame, further stamps are
 * ignored until the next BeginFrame. Ticks are converted with the context's TimestampFrequency,
 * and times are relative to the frame's first stamp.
 */
using System;
using System.Collections.Generic;
using Evergine.Common.Graphics;

using Evergine.Framework.Graphics;

namespace Typhoon.Features.ProgressiveRendering;

/// <summary>
/// One stamp, with its time since the frame's first stamp and since the previous stamp, both in
/// milliseconds.
/// </summary>
public readonly struct GpuTimestampSample
{
    public readonly string Label;
    public readonly double TimeSinceFrameStartMs;
    public readonly double DeltaFromPreviousMs;

    public GpuTimestampSample(string label, double sinceStartMs, double deltaMs)
    {
        this.Label = label;
        this.TimeSinceFrameStartMs = sinceStartMs;
        this.DeltaFromPreviousMs = deltaMs;
    }

    public override string ToString()
        => $"{this.Label}: {this.DeltaFromPreviousMs:0.0000} ms (start {this.TimeSinceFrameStartMs:0.0000} ms)";
}

public readonly struct GpuTimestampIntervalSample
{
    public readonly string Label;
    public readonly double StartMs;   // Start timestamp relative to frame start
    public readonly double EndMs;     // End timestamp relative to frame start
    public readonly double DurationMs; // End - Start
    /// <summary>
    /// The constructor sets this to 0, and nothing in this file computes it.
    /// </summary>
    public readonly double DurationRatio;

    public GpuTimestampIntervalSample(string label, double startMs, double endMs, double durationMs)
    {
        Label = label;
        StartMs = startMs;
        EndMs = endMs;
        DurationMs = durationMs;
        DurationRatio = 0.0;
    }

    public override string ToString()
        => $"{Label}: {DurationMs:0.0000} ms (start {StartMs:0.0000} ms, end {EndMs:0.0000} ms)";
}

public class GpuTimestampProfiler :
    IDisposable
{
    private readonly GraphicsContext graphicsContext;
    private readonly QueryHeap queryHeap;
    /// <summary>
    /// Readback array sized to the query heap, so it can hold every slot ReadData can return.
    /// </summary>
    private readonly ulong[] rawResults;
    private readonly List<string> labels = [];
    private readonly List<GpuTimestampSample> samples = [];
    private readonly List<GpuTimestampIntervalSample> intervalSamples = [];
    /// <summary>
    /// Next query slot, which also equals the number of stamps written this frame.
    /// </summary>
    private uint nextIndex;
    private bool frameFinalized;

    public GpuTimestampProfiler(GraphicsContext graphicsContext, uint maxQueries = 64)
    {
        this.graphicsContext = graphicsContext ?? throw new ArgumentNullException(nameof(graphicsContext));
        this.MaxQueries = maxQueries;

        var queryDescription = new QueryHeapDescription
        {
            // Use timestamp queries (GPU clock ticks) so we can measure intra-frame durations
            // between arbitrary points without incurring boolean/occlusion query overhead.
            Type = QueryType.Timestamp,
            QueryCount = maxQueries,
        };
        this.queryHeap = this.graphicsContext.Factory.CreateQueryHeap(ref queryDescription);
        this.rawResults = new ulong[maxQueries];
    }

    public IReadOnlyList<GpuTimestampSample> Samples => this.samples;

    public IReadOnlyList<GpuTimestampIntervalSample> Intervals => this.intervalSamples;

    public double FrameTotalMs { get; private set; }

    public uint MaxQueries { get; }

    public void BeginFrame()
    {
        this.nextIndex = 0;
        this.labels.Clear();
        this.samples.Clear();
    this.intervalSamples.Clear();
        this.FrameTotalMs = 0;
        this.frameFinalized = false;
    }

    /// <summary>
    /// Stamps are dropped without error once the frame is finalized or the heap is full. With the
    /// default 64 queries, the 65th stamp of a frame is ignored, and its Begin or End partner then
    /// forms no interval.
    /// </summary>
    public void Stamp(CommandBuffer commandBuffer, string label)
    {
        if (this.frameFinalized || commandBuffer is null)
        {
            return;
        }

        if (this.nextIndex >= this.MaxQueries)
        {
            return;
        }

        commandBuffer.WriteTimestamp(this.queryHeap, this.nextIndex);
        this.labels.Add(label);
        this.nextIndex++;
    }

    public void EndFrame()
    {
        // With no stamps there is nothing to read, but the frame is still marked finalized.
        if (this.frameFinalized || this.nextIndex == 0)
        {
            this.frameFinalized = true;
            return;
        }

        // Read the query results.
    this.queryHeap.ReadData(0, this.nextIndex, this.rawResults);

        double frequency = this.graphicsContext.TimestampFrequency;
        // The first stamp is the time origin, so sample 0 has zero start and zero delta.
        ulong frameStamp = this.rawResults[0];
        ulong previousStamp = frameStamp;

        for (uint i = 0; i < this.nextIndex; i++)
        {
            ulong rawStamp = this.rawResults[i];
            // For example, at 1,000,000,000 ticks per second, a difference of 2,500,000 ticks
            // gives 2.5 ms.
            double sinceStartMs = ((rawStamp - frameStamp) / frequency) * 1000.0;
            double deltaMs = ((rawStamp - previousStamp) / frequency) * 1000.0;
            this.samples.Add(new GpuTimestampSample(this.labels[(int)i], sinceStartMs, deltaMs));
            previousStamp = rawStamp;
        }

        // Build interval samples from Begin/End marker pairs
        var openStamps = new Dictionary<string, (ulong RawStamp, double SinceStartMs)>();
        // Begin stamps are held by their base label until an End with the same base arrives. An
        // End without an open Begin is skipped, and a second Begin with the same base replaces the
        // first.
        for (int i = 0; i < this.labels.Count; i++)
        {
            string lbl = this.labels[i];
            ulong raw = this.rawResults[i];

            if (lbl.EndsWith(".Begin"))
            {
                // Removes the six characters of ".Begin", so "ComputeDepth0.Begin" becomes
                // "ComputeDepth0".
                string baseLabel = lbl.Substring(0, lbl.Length - 6);
                openStamps[baseLabel] = (raw, this.samples[i].TimeSinceFrameStartMs);
            }
            else if (lbl.EndsWith(".End"))
            {
                string baseLabel = lbl.Substring(0, lbl.Length - 4);
                if (openStamps.TryGetValue(baseLabel, out var begin))
                {
                    double endMs = this.samples[i].TimeSinceFrameStartMs;
                    double durationMs = endMs - begin.SinceStartMs;
                    this.intervalSamples.Add(new GpuTimestampIntervalSample(
                        baseLabel,
                        begin.SinceStartMs,
                        endMs,
                        durationMs));
                    openStamps.Remove(baseLabel);
                }
            }
        }

        if (this.intervalSamples.Count > 0)
        {
            // Intervals are appended in the order their End stamps occur, so this spans from the
            // first-closed interval's start to the last-closed interval's end.
            this.FrameTotalMs = this.intervalSamples[^1].EndMs - this.intervalSamples[0].StartMs;
        }
        this.frameFinalized = true;
    }

    public void Dispose()
    {
        this.queryHeap?.Dispose();
    }
}
