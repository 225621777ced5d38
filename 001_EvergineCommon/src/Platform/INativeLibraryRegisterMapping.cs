namespace Evergine.Platform
{
    /// <summary>
    /// Maps a generic native library name to the file to load on a platform.
    /// </summary>
    public interface INativeLibraryRegisterMapping
    {
        /// <summary>
        /// Gets the platform file name for a library; returns false when this mapping has none.
        /// </summary>
        bool TryGetLibraryNameFor(string libraryName, Evergine.Common.PlatformType platform, out string platformLibraryName);
    }
}
