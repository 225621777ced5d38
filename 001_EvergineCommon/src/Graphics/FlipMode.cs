namespace Evergine.Common.Graphics
{
    using System;

    /// <summary>
    /// The flip options.
    /// </summary>
    [Flags]
    public enum FlipMode : byte
    {
        /// <summary>
        /// No flip.
        /// </summary>
        None = 0,

        /// <summary>
        /// Flip horizontally.
        /// </summary>
        FlipHorizontally = 1,

        /// <summary>
        /// Flip vertically.
        /// </summary>
        FlipVertically = 2,
    }
}
