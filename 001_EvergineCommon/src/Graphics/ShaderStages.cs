/*
 * Shader stage bit flags stored in a short, one bit per stage, so a set of stages combines into
 * one value.
 */
using System;

namespace Evergine.Common.Graphics
{
    [Flags]
    public enum ShaderStages : short
    {
        Undefined           = 0,
        Vertex              = 1 << 0,
        Hull                = 1 << 1,
        Domain              = 1 << 2,
        Geometry            = 1 << 3,
        Pixel               = 1 << 4,
        Compute             = 1 << 5,

        // Ray Tracing
        RayGeneration       = 1 << 6,
        Miss                = 1 << 7,
        ClosestHit          = 1 << 8,
        AnyHit              = 1 << 9,
        Intersection        = 1 << 10,

        // DX12
        Mesh                = 1 << 11,
        /// <summary>
        /// Amplification takes bit 12; a short has room up to bit 14 before reaching its sign bit.
        /// </summary>
        Amplification       = 1 << 12,
    }
}
