using System;

namespace Evergine.Common.Graphics.Raytracing
{
    /// <summary>
    /// None is 0, so a zeroed instance has no instance flags.
    /// </summary>
    [Flags]
    public enum AccelerationStructureInstanceFlags
    {
        None,
        TriangleCullDisable,
        TriangleFrontCounterclockwise,
        ForceOpaque,
        ForceNonOpaque,
    }
}
