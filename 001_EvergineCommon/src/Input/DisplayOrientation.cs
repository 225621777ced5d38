using System;

namespace Evergine.Common.Input
{
    /// <summary>
    /// Specifies the requested orientation of the application user interface.
    /// </summary>
    [Flags]
    public enum DisplayOrientation
    {
        /// <summary>
        /// No preferred orientation.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Orientation to the left.
        /// </summary>
        LandscapeLeft = 1 << 0,

        /// <summary>
        /// Orientation to the right.
        /// </summary>
        LandscapeRight = 1 << 1,

        /// <summary>
        /// Upright orientation.
        /// </summary>
        Portrait = 1 << 2,

        /// <summary>
        /// Upside-down orientation.
        /// </summary>
        PortraitFlipped = 1 << 3,
    }
}
