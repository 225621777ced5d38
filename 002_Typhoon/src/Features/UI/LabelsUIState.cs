/*
 * Three modes of the labels UI: show, edit or merge.
 */
namespace Typhoon.Features.UI;

internal enum LabelsUIState
{
    Show,
    Edit,
    Merge
}
