/*
 * Whether a selection action selects points, unselects them or inverts them.
 */
namespace Typhoon.Features.PointSelection;

public enum Mode
{
    Select,
    Unselect,
    Invert
}
