/*
 * Seven selector kinds for point selection; None is last, so it has value 6.
 */
namespace Typhoon.Features.PointSelection;

public enum Selectors
{
    Brush,
    Sphere,
    Rectangle,
    Cube,
    Label,
    Range,
    None
}
