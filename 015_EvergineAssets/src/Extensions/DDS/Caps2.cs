/*
 * DDS extra capability bits: a cube map flag, one bit for each cube face, and a volume flag.
 */
using System;

namespace Evergine.Assets.Extensions.DDS
{
    [Flags]
    enum Caps2 : uint
    {
        CubeMap = 0x00000200,
        CubeMapPositiveX = 0x00000400,
        CubeMapNegativeX = 0x00000800,
        CubeMapPositiveY = 0x00001000,
        CubeMapNegativeY = 0x00002000,
        CubeMapPositiveZ = 0x00004000,
        CubeMapNegativeZ = 0x00008000,
        Volume = 0x00200000,
    }
}
