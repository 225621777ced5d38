/*
 * Three limit-box states: none, shown with handlers, or shown without them.
 */
namespace Typhoon.Features.LimitBox;

internal enum LimitBoxState
{
    None,
    LimitBoxWithHandlers,
    LimitBoxWithoutHandlers,
}
