/*
 * Sort order choices stored in a byte; None is 0, the default.
 */
namespace Evergine.Common.Graphics
{
    public enum SortMode : byte
    {
        None,
        FrontToBack,
        BackToFront
    }
}
