/*
 * Sampler border colors and preset sampler states.
 */
namespace Evergine.Common.Graphics
{
    public enum SamplerBorderColor : byte
    {
        TransparentBlack,
        OpaqueBlack,
        OpaqueWhite
    }

    /// <summary>
    /// Presets run filter by filter in Clamp, Wrap, Mirror order, so value = filter × 3 + mode; 4
    /// is LinearWrap, and Custom (9) follows.
    /// </summary>
    public enum SamplerStateEnum
    {
        PointClamp = 0,
        PointWrap = 1,
        PointMirror = 2,
        LinearClamp = 3,
        LinearWrap = 4,
        LinearMirror = 5,
        AnisotropicClamp = 6,
        AnisotropicWrap = 7,
        AnisotropicMirror = 8,
        Custom = 9,
    }
}
