namespace Evergine.Framework.XR.TrackedDevices
{
    /// <summary>
    /// Specifies what type of tracking device a TrackedDevice is.
    /// </summary>
    public enum XRTrackedDeviceType : byte
    {
        /// <summary>
        /// This TrackedDevice is not tracked.
        /// </summary>
        Invalid = 0,

        /// <summary>
        /// The input source device is a head-mounted display.
        /// </summary>
        HMD = 1 << 0,

        /// <summary>
        /// The input source device is a hand-held controller of some kind.
        /// </summary>
        Controller = 1 << 1,

        /// <summary>
        /// The input source device is something that is tracked by a controller.
        /// </summary>
        GenericTracker = 1 << 2,

        /// <summary>
        /// The input source device is an XR camera or laser tracking device.
        /// </summary>
        TrackingReference = 1 << 3,

        /// <summary>
        /// The input source device is intended to simply rebroadcast data that is already tracked.
        /// </summary>
        DisplayRedirect = 1 << 4,

        /// <summary>
        /// The input source device is an articulated hand-tracking source.
        /// </summary>
        Hand = 1 << 5,
    }
}
