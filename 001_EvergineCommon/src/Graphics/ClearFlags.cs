namespace Evergine.Common.Graphics
{
    using System;

    /// <summary>
    /// A mask of bit flags that specify what to clear.
    /// </summary>
    [Flags]
    public enum ClearFlags
    {
        /// <summary>
        /// No clear any buffer.
        /// </summary>
        None = 0,

        /// <summary>
        /// Clear the target render texture.
        /// </summary>
        Target = 0x1,

        /// <summary>
        /// Clear the depth buffer.
        /// </summary>
        Depth = 0x2,

        /// <summary>
        /// Clear the stencil buffer.
        /// </summary>
        Stencil = 0x4,

        /// <summary>
        /// Clear color, depth and stencil buffers.
        /// </summary>
        All = Target | Depth | Stencil,
    }
}
