namespace Evergine.Editor.Launcher.Models
{
    /// <summary>
    /// Universal POCO for Evergine Launcher resources.
    /// </summary>
    public abstract class LauncherResource
    {
        /// <summary>
        /// Gets or sets resource title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets resource description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets resource URI.
        /// </summary>
        public string Uri { get; set; }

        /// <summary>
        /// Gets or sets resource Image.
        /// </summary>
        public string Image { get; set; }
    }
}
