/*
 * The kind of resource a DDS texture describes, stored as an unsigned 32-bit value.
 */
namespace Evergine.Assets.Extensions.DDS
{
    enum ResourceDimension : uint
    {
        Unknown = 0,
        Buffer = 1,
        Texture1D = 2,
        Texture2D = 3,
        Texture3D = 4,
    }
}
