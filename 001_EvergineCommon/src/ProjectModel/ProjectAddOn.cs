namespace Evergine.Common
{
    /// <summary>
    /// An add-on referenced by the project.
    /// </summary>
    public class ProjectAddOn
    {
        /// <summary>
        /// Gets or sets the add-on identifier.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the add-on version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Gets or sets the local path of the add-on, if any.
        /// </summary>
        public string LocalPath { get; set; }
    }
}
