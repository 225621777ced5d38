using System;

namespace Evergine.Common.Graphics.Raytracing
{
    /// <summary>
    /// Declared as flags, but the members take the default sequential values from 0 up.
    /// </summary>
    [Flags]
    public enum AccelerationStructureFlags
    {
        None,
        AllowUpdate,
        AllowCompactation,
        PreferFastTrace,
        PreferFastBuild,
        MinimizeMemory,
        PerformUpdate,
    }
}
