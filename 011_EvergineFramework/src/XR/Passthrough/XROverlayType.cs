namespace Evergine.Framework.XR.Passthrough
{
    /// <summary>
    /// The XR overlay type
    /// </summary>
    public enum XROverlayType
    {
        /// <summary>
        /// None overlay
        /// </summary>
        None = 0,

        /// <summary>
        /// Underlay overlay
        /// </summary>
        Underlay,

        /// <summary>
        /// Overlay
        /// </summary>
        Overlay,
    }
}
