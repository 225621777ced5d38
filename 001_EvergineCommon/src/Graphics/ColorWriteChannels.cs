namespace Evergine.Common.Graphics
{
    using System;

    /// <summary>
    /// Enables per-channel writing for all color targets.
    /// </summary>
    [Flags]
    public enum ColorWriteChannels
    {
        /// <summary>
        /// Disable all
        /// </summary>
        None = 0,

        /// <summary>
        /// Enable red channel.
        /// </summary>
        Red = 1,

        /// <summary>
        /// Enable green channel.
        /// </summary>
        Green = 2,

        /// <summary>
        /// Enable blue channel.
        /// </summary>
        Blue = 4,

        /// <summary>
        /// Enable alpha channel.
        /// </summary>
        Alpha = 8,

        /// <summary>
        /// Enable all channels.
        /// </summary>
        All = Red | Green | Blue | Alpha
    }
}
