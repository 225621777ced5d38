namespace Evergine.Common
{
    /// <summary>
    /// The platform types.
    /// </summary>
    public enum PlatformType
    {
        /// <summary>
        /// Undefined platform.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Windows platform.
        /// </summary>
        Windows = 1,

        /// <summary>
        /// Android platform.
        /// </summary>
        Android = 2,

        /// <summary>
        /// iOS platform.
        /// </summary>
        iOS = 3,

        /// <summary>
        /// Linux platform.
        /// </summary>
        Linux = 4,

        /// <summary>
        /// MacOS platform.
        /// </summary>
        MacOS = 5,

        /// <summary>
        /// Web platform.
        /// </summary>
        Web = 6,
        UWP = 7,
    }
}
