using Evergine.Mathematics;

namespace Typhoon.Features.ProgressiveRendering;

/// <summary>
/// What a point cloud hands to the batcher each frame: its range in the shared point buffers, its
/// transform and its label colours and visibility.
/// </summary>
public struct RenderBatch
{
    public uint StartIndex;
    public uint EndIndex;
    public Matrix4x4 WorldMatrix;
    public Vector4[] LabelColor;
    public uint[] LabelVisibility;

    public uint LabelCount => (uint)(this.LabelVisibility?.Length ?? this.LabelColor?.Length ?? 0);

    /// <summary>
    /// Label colours when the cloud sends them, point colours otherwise (as PointDataManager names
    /// the colour directives).
    /// </summary>
    public string RenderColorDirective => this.LabelColor != null ? "COLOR_LABEL" : "COLOR_POINT";

    public string HasLabelsDirective => this.LabelVisibility != null ? "HAS_LABELS" : "HAS_LABELS_OFF";
}
