/*
 * DDS surface capability bits, combinable through the Flags attribute.
 */
using System;

namespace Evergine.Assets.Extensions.DDS
{
    [Flags]
    enum Caps : uint
    {
        Complex = 0x00000008,
        MipMap = 0x00400000,
        Texture = 0x00001000,
    }
}
