/*
 * Shows an ImGui window that lets the user switch GPU profiling on and off and lists the timed
 * intervals from the draw context's GpuTimestampProfiler. With profiling off, only a start button
 * is drawn. With it on, a stop button, an auto-scroll checkbox, totals and a scrolling table of
 * interval label, duration, start and end follow. Every path after igBegin ends with igEnd.
 */
using Evergine.Bindings.Imgui;
using Evergine.Mathematics;
using Evergine.UI;
using Evergine.Framework.Graphics;

namespace Typhoon.Features.ProgressiveRendering;

public class GpuProfilerDrawable :
    Drawable3D
{
    /// <summary>
    /// Backing fields are passed to ImGui by pointer so the widgets can write the user's choices
    /// back across frames.
    /// </summary>
    private bool _windowOpen = true;
    /// <summary>
    /// Interval count seen on the previous draw, used to scroll only when the count changes.
    /// </summary>
    private int _lastSampleCount = 0;
    private bool _autoScroll = true;

    public override unsafe void Draw(DrawContext drawContext)
    {
        ProgressiveDrawContext progressiveContext = drawContext as ProgressiveDrawContext;
        if (progressiveContext is null)
        {
            return;
        }

        GpuTimestampProfiler profiler = progressiveContext.Profiler;

        // Start the overlay window
        var windowOpen = ImGUIHelpers.Pointer(ref _windowOpen);
        // FirstUseEver applies this size only the first time the window appears, after which the
        // user's resizing is kept.
        ImguiNative.igSetNextWindowSize(new Vector2(360, 260), ImGuiCond.FirstUseEver);
        // igBegin returns false when the window is collapsed or clipped, yet igEnd must still be
        // called to balance it.
        if (!ImguiNative.igBegin("GPU Profiler", windowOpen, ImGuiWindowFlags.None))
        {
            ImguiNative.igEnd();
            return;
        }

        if (profiler is null)
        {
            if (ImguiNative.igButton("Start Profiling", Vector2.Zero))
            {
                progressiveContext.EnableGpuProfiling(enabled: true);
            }

            ImguiNative.igSeparator();
            ImguiNative.igText("Profiler disabled.");
            ImguiNative.igEnd();
            return;
        }

        // Stopping returns right away, so the table is not drawn from a profiler that has just
        // been turned off.
        if (ImguiNative.igButton("Stop Profiling", Vector2.Zero))
        {
            progressiveContext.EnableGpuProfiling(enabled: false);
            ImguiNative.igEnd();
            return;
        }

        ImguiNative.igSameLine(0, -1);
        ImguiNative.igCheckbox("Auto Scroll", ImGUIHelpers.Pointer(ref _autoScroll));

        // These are the intervals built by the profiler's last EndFrame.
        var intervals = profiler.Intervals;
        ImguiNative.igText($"Intervals: {intervals.Count}  Frame Total: {profiler.FrameTotalMs:0.0000} ms");
        ImguiNative.igSeparator();

        // Create table with scrolling
        const int numColumns = 4; // Label, Duration, Start, End
        if (ImguiNative.igBeginTable(
                "GpuIntervalsTable",
                numColumns,
                (ImGuiTableFlags)(
                    ImGuiTableFlags.RowBg |
                    ImGuiTableFlags.BordersInnerV |
                    ImGuiTableFlags.BordersOuter |
                    ImGuiTableFlags.ScrollY),
                Vector2.Zero,
                0))
        {
            // Table columns
            ImguiNative.igTableSetupColumn("Label", ImGuiTableColumnFlags.None, 0, 0);
            ImguiNative.igTableSetupColumn("Duration (ms)", ImGuiTableColumnFlags.None, 0, 1);
            ImguiNative.igTableSetupColumn("Start (ms)", ImGuiTableColumnFlags.None, 0, 2);
            ImguiNative.igTableSetupColumn("End (ms)", ImGuiTableColumnFlags.None, 0, 3);

            // Header row
            ImguiNative.igTableHeadersRow();

            // Data rows
            for (int i = 0; i < intervals.Count; i++)
            {
                var interval = intervals[i];
                ImguiNative.igTableNextRow(0, 0);

                // Label column
                ImguiNative.igTableNextColumn();
                ImguiNative.igText(interval.Label);

                // Duration column
                ImguiNative.igTableNextColumn();
                ImguiNative.igText($"{interval.DurationMs:0.0000}");

                // Start column
                ImguiNative.igTableNextColumn();
                ImguiNative.igText($"{interval.StartMs:0.0000}");

                // End column
                ImguiNative.igTableNextColumn();
                ImguiNative.igText($"{interval.EndMs:0.0000}");
            }

            // Auto-scroll to bottom when new items arrive
            if (_autoScroll && intervals.Count > 0 && intervals.Count != _lastSampleCount)
            {
                ImguiNative.igSetScrollHereY(1.0f);
            }
            // Updated on every draw, so a steady count never forces the scroll back to the bottom
            // after the user scrolls up.
            _lastSampleCount = intervals.Count;

            ImguiNative.igEndTable();
        }

        ImguiNative.igEnd();
    }
}
