namespace Evergine.Framework.XR.TrackableItems.Planes
{
    /// <summary>
    /// XRPlaneTrackableType
    /// </summary>
    public enum XRPlaneTrackableType
    {
        /// <summary>
        /// The horizontal upward
        /// </summary>
        HorizontalUpwardFacing,

        /// <summary>
        /// The horizontal downwar
        /// </summary>
        HorizontalDownwardFacing,

        /// <summary>
        /// The vertical
        /// </summary>
        Vertical,
    }
}
