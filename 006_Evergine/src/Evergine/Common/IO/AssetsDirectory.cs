using System.IO;

namespace Evergine.Common.IO
{
    /// <summary>
    /// The folder the application's assets are read from; relative paths are taken from
    /// <see cref="RootPath"/>. Registered as a service so components can open assets by path.
    /// </summary>
    public class AssetsDirectory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AssetsDirectory"/> class.
        /// </summary>
        /// <param name="rootPath">The assets folder; by default "Content", as the assets service uses.</param>
        public AssetsDirectory(string rootPath = "Content")
        {
            this.RootPath = rootPath;
        }

        /// <summary>
        /// Gets the assets folder.
        /// </summary>
        public string RootPath { get; }

        /// <summary>
        /// Whether an asset file exists at a path relative to the assets folder.
        /// </summary>
        /// <param name="path">The relative path.</param>
        /// <returns>True if the file exists.</returns>
        public bool Exists(string path) => File.Exists(Path.Combine(this.RootPath, path));

        /// <summary>
        /// Opens an asset file for reading.
        /// </summary>
        /// <param name="path">The relative path.</param>
        /// <returns>The file stream.</returns>
        public Stream Open(string path) => File.OpenRead(Path.Combine(this.RootPath, path));
    }
}
