using System;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Bitmask of render flags.
    /// </summary>
    [Flags]
    public enum RenderFlags
    {
        /// <summary>
        /// None render flag.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates if mesh must cast shadows.
        /// </summary>
        CastShadows = 1,

        /// <summary>
        /// Indicates if mesh can be culled.
        /// </summary>
        Cull = 2,
    }
}
