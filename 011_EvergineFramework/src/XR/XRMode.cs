namespace Evergine.Framework.XR
{
    /// <summary>
    /// The XR mode
    /// </summary>
    public enum XRMode
    {
        /// <summary>
        /// Tracking from both controllers.
        /// </summary>
        Both,

        /// <summary>
        /// Tracking from the left controller.
        /// </summary>
        Left,

        /// <summary>
        /// Tracking from the right controller.
        /// </summary>
        Right,

        /// <summary>
        /// Disabled mode, XR controls not used.
        /// </summary>
        Disabled,
    }
}
