/*
 * Extra DDS resource options as combinable bits; TextureCube marks a cube map, and None sets no
 * bits.
 */
using System;

namespace Evergine.Assets.Extensions.DDS
{
    [Flags]
    enum ResourceMiscFlags : uint
    {
        None = 0,
        GenerateMips = 1,
        Shared = 2,
        TextureCube = 4,
        SharedKeyedMutex = 16,
        GdiCompatible = 32,
    }
}
