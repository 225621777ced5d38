namespace Evergine.Framework.XR.TrackableItems.Images
{
    /// <summary>
    /// Specifies how well a tracked image is being tracked
    /// </summary>
    public enum XRImageTrackingMethod
    {
        /// <summary>
        /// The device is no longer tracking this image
        /// </summary>
        NotTracking = 0,

        /// <summary>
        /// The device can still see the image, but with reduced accuracy. 
        /// If it is no longer visible, the Pose property is its last known value. 
        /// The value of Size is always correct
        /// </summary>
        LastKnownPose   = 1,

        /// <summary>
        /// The device is fully tracking the image
        /// </summary>
        FullTracking    = 2
    }
}
