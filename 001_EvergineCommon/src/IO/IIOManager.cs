using System;
using System.IO;

namespace Evergine.Common.IO
{
    /// <summary>
    /// Provides an interface to access the different input/output features of the target platform.
    /// </summary>
    public interface IIOManager : IDisposable
    {
        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>
        /// The location.
        /// </value>
        string Location { get; set; }

        /// <summary>
        /// Opens the content file defined by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// A <see cref="Stream" /> for reading the content file.
        /// </returns>
        Stream OpenContentFile(string path);

        /// <summary>
        /// Determines whether exists a content file defined by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>True when the file exists.</returns>
        bool ExistsContentFile(string path);

        /// <summary>
        /// Determines whether exists a storage file defined by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>True when the file exists.</returns>
        bool ExistsStorageFile(string path);

        /// <summary>
        /// Creates/opens the file specified in path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>
        /// A <see cref="Stream" /> opened in the specified mode and path, with read/write access and not shared.
        /// </returns>
        Stream CreateStorageFile(string path);

        /// <summary>
        /// Opens the storage file defined by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="mode">A <see cref="FileMode" /> value that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
        /// <returns>
        /// A <see cref="Stream" /> that represents the file on the storage.
        /// </returns>
        Stream OpenStorageFile(string path, FileMode mode);

        /// <summary>
        /// Opens the storage file defined by path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <param name="mode">A <see cref="FileMode" /> value that specifies whether a file is created if one does not exist, and determines whether the contents of existing files are retained or overwritten.</param>
        /// <param name="access">A <see cref="FileAccess" /> value that specifies the operations that can be performed on the file.</param>
        /// <returns>
        /// A <see cref="Stream" /> that represents the file on the storage.
        /// </returns>
        Stream OpenStorageFile(string path, FileMode mode, FileAccess access);

        /// <summary>
        /// Deletes an storage file.
        /// </summary>
        /// <param name="path">the path of the file to be deleted.</param>
        /// <exception cref="ArgumentNullException">path is null/ or empty</exception>
        /// <exception cref="ArgumentException">path contains invalid characters</exception>
        void DeleteStorageFile(string path);

        /// <summary>
        /// Moves the storage file old path to new path.
        /// </summary>
        /// <param name="oldPath">The old path.</param>
        /// <param name="newPath">The new path.</param>
        void MoveStorageFile(string oldPath, string newPath);

        /// <summary>
        /// Gets the creation time.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>The file creation time in a <see cref="DateTimeOffset" />.</returns>
        DateTimeOffset GetCreationTime(string path);
        
        /// <summary>
        /// Gets the files in content path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Array of strings containing the files.</returns>
        string[] GetContentFileNames(string path);

        /// <summary>
        /// Gets the directories in content path.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Array of strings containing the directories.</returns>
        string[] GetContentDirectories(string path);

        /// <summary>
        /// Gets the file names by search pattern.
        /// </summary>
        /// <param name="searchPattern">The search pattern.</param>
        /// <returns>
        /// Array of strings containing the file names.
        /// </returns>
        string[] GetFileNames(string searchPattern);

        /// <summary>
        /// Creates a directory. 
        /// </summary>
        void CreateDirectory(string directoryName);

        /// <summary>
        /// Deletes a directory. 
        /// </summary>
        /// <param name="directoryName">The path.e.g. folder/folder2 </param>
        void DeleteDirectory(string directoryName);

        /// <summary>
        /// Determines whether exists a directory specified as path.
        /// </summary>
        /// <param name="directoryName">The path.e.g. folder/file.extension</param>
        /// <returns>True when the directory exists.</returns>
        bool DirectoryExists(string directoryName);

        /// <summary>
        /// searchPattern selects which directory names are returned, alongside GetFileNames.
        /// </summary>
        string[] GetDirectoryNames(string searchPattern);

        /// <summary>
        /// Gets RGBA bytes from an input stream providing width and height.
        /// </summary>
        /// <param name="imageStream">The image stream.</param>
        /// <param name="imageWidth">Width of the image.</param>
        /// <param name="imageHeight">Height of the image.</param>
        /// <returns>An array of bytes with RGBA format.</returns>
        byte[] GetRGBABytes(Stream imageStream, out int imageWidth, out int imageHeight);

        /// <summary>
        /// Saves the content of a file to picture library.
        /// </summary>
        /// <param name="path">The path.</param>
        void SavePictureToLibrary(string path);

        /// <summary>
        /// Saves the content of a file to picture library.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="fileStream">The file stream.</param>
        void SavePictureToLibrary(string fileName, Stream fileStream);
    }
}
