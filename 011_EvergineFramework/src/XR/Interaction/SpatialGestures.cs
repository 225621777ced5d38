using System;

namespace Evergine.Framework.XR.Interaction
{
    /// <summary>
    /// The spatial gestures flags. HoloLens 2 only supports Tap, DoubleTap, Hold and ManipulationTranslate gestures with hands and controllers
    /// More information: https://docs.microsoft.com/en-us/windows/mixed-reality/design/gaze-and-commit#hololens-2-update-air-tap-and-direct-manipulation
    /// </summary>
    [Flags]
    public enum SpatialGestures : uint
    {
        /// <summary>
        /// None is the empty set, and HasFlag(None) is true for every value, so test the other
        /// flags instead.
        /// </summary>
        None = 0u,
        /// <summary>
        /// Each gesture is its own bit, so Tap | Hold equals 5u.
        /// </summary>
        Tap = 1u,
        DoubleTap = 2u,
        Hold = 4u,
        ManipulationTranslate = 8u,
        NavigationX = 16u,
        NavigationY = 32u,
        NavigationZ = 64u,
        NavigationRailsX = 128u,
        NavigationRailsY = 256u,
        NavigationRailsZ = 512u,
    }
}
