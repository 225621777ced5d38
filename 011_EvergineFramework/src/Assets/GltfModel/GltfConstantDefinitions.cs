/*
 * Declares an alpha mode enumeration with explicit values and a struct that pairs a texture GUID
 * with a sampler GUID.
 */
using System;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Assets.GltfModel
{
    public enum AlphaMode
    {
        Opaque = 0,
        Alpha = 1,
        AlphaCutout = 2,
    }

    [StructLayout(LayoutKind.Sequential, Pack = 4)]
    public struct TextureSamplerPair
    {
        public Guid TextureID;

        public Guid SamplerID;
    }
}
