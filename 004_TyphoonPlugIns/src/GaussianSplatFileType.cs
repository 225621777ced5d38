/*
 * Names the five Gaussian splat file formats, one member per format.
 */
namespace Typhoon.PlugIns
{
    public enum GaussianSplatFileType
    {
        Ksplat,
        Ply,
        Sog,
        Splat,
        Spz,
    }
}
