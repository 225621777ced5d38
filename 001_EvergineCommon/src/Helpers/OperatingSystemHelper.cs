using System.Runtime.InteropServices;

namespace Evergine.Common
{
    /// <summary>
    /// Tells the platform the process runs on.
    /// </summary>
    public static class OperatingSystemHelper
    {
        /// <summary>
        /// Gets the current platform (Undefined when not recognized).
        /// </summary>
        public static PlatformType GetCurrentPlatfom()
        {
            if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
            {
                return PlatformType.Windows;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
            {
                return PlatformType.MacOS;
            }

            if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux))
            {
                return PlatformType.Linux;
            }

            return PlatformType.Undefined;
        }

        public static bool IsOSPlatform(PlatformType platform)
        {
            return GetCurrentPlatfom() == platform;
        }
    }
}
