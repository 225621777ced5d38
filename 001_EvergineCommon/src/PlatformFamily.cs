namespace Evergine.Common
{
    /// <summary>
    /// The platform families.
    /// </summary>
    public enum PlatformFamily
    {
        /// <summary>
        /// Unsupported platform.
        /// </summary>
        Unsupported = 0,

        /// <summary>
        /// Mobile platform.
        /// </summary>
        Mobile = 1,

        /// <summary>
        /// Desktop platform.
        /// </summary>
        Desktop = 2,

        /// <summary>
        /// Console platform.
        /// </summary>
        Console = 3,
    }
}
