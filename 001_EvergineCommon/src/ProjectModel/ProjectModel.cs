using System.Collections.Generic;

namespace Evergine.Common
{
    /// <summary>
    /// The project file model (.weproj): content folder, add-ons and profiles.
    /// </summary>
    public class ProjectModel
    {
        /// <summary>
        /// Gets or sets the profiles of the project.
        /// </summary>
        public List<ProjectProfile> Profiles { get; set; } = new List<ProjectProfile>();

        /// <summary>
        /// Gets or sets the add-ons used by the project.
        /// </summary>
        public List<ProjectAddOn> Packages { get; set; } = new List<ProjectAddOn>();

        /// <summary>
        /// Gets or sets the content folder path, relative to the project file.
        /// </summary>
        public string ResourcesPath { get; set; }
    }
}
