/*
 * Two coloring choices for points: Point (0) or Label (1).
 */
namespace Typhoon.Features.ProgressiveRendering;

public enum ColorMode
{
    Point,
    Label
}
