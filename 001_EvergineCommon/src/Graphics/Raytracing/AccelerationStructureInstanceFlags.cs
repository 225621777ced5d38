/*
 * Per-instance overrides for triangle culling, winding and opacity, each on its own bit so they
 * combine.
 */
using System;

namespace Evergine.Common.Graphics.Raytracing
{
    [Flags]
    public enum AccelerationStructureInstanceFlags
    {
        None = 0,
        TriangleCullDisable = 1 << 0,
        TriangleFrontCounterclockwise = 1 << 1,
        ForceOpaque = 1 << 2,
        ForceNonOpaque = 1 << 3,
    }
}
