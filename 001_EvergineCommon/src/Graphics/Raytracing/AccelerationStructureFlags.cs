using System;

namespace Evergine.Common.Graphics.Raytracing
{
    /// <summary>
    /// Declared as flags; each member takes its own bit so values can be combined.
    /// </summary>
    [Flags]
    public enum AccelerationStructureFlags
    {
        None = 0,
        AllowUpdate = 1 << 0,
        AllowCompactation = 1 << 1,
        PreferFastTrace = 1 << 2,
        PreferFastBuild = 1 << 3,
        MinimizeMemory = 1 << 4,
        PerformUpdate = 1 << 5,
    }
}
