namespace Typhoon.Features.PointSelection;

/// <summary>
/// A range of point indices in the shared point buffers, with the label or the mode an operation
/// applies to it.
/// </summary>
public class SelectRange
{
    public uint StartIndex;
    public uint EndIndex;
    public int LabelId;
    public Mode SelectionMode;
}
