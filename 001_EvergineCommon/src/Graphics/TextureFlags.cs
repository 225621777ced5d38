/*
 * Texture binding and mip-generation options, one bit each within a byte, so they combine.
 */
using System;

namespace Evergine.Common.Graphics
{
    [Flags]
    public enum TextureFlags : byte
    {
        None = 0,
        ShaderResource = 1 << 0,
        RenderTarget = 1 << 1,
        UnorderedAccess = 1 << 2,
        DepthStencil = 1 << 3,
        GenerateMipmaps = 1 << 4,
    }
}
