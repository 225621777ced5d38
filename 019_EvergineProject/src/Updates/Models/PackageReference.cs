namespace Evergine.Project.Updates.Models
{
    /// <summary>
    /// A NuGet package used by a project: its id and version as written, and how it is used.
    /// </summary>
    public class PackageReference
    {
        public PackageReference(string id, string version)
        {
            this.Id = id;
            this.Version = version;
        }

        public string Id { get; set; }

        public string Version { get; set; }

        /// <summary>
        /// True when the package comes in through another package rather than being referenced
        /// by the project itself.
        /// </summary>
        public bool IsTransitive { get; set; }

        /// <summary>
        /// True when the package is one of the engine core packages.
        /// </summary>
        public bool IsCorePackage { get; set; }
    }
}
