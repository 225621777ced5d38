/*
 * Preset rasterizer states by cull mode and fill mode, with Custom for any other setup.
 */
namespace Evergine.Common.Graphics
{
    public enum RasterizeStateEnum
    {
        CullFront,
        CullBack,
        None,
        WireframeCullFront,
        WireframeCullBack,
        WireframeCullNone,
        Custom,
    }
}
