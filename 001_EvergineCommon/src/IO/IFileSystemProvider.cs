namespace Evergine.Common.IO
{
    /// <summary>
    /// Defines the provides the file system for managing content resources.
    /// </summary>
    public interface IFileSystemProvider
    {
        /// <summary>
        /// Gets the file system of the underlying resource manager.
        /// </summary>
        IFileSystem FileSystem { get; }
    }
}
