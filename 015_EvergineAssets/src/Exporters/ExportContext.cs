using Evergine.Assets.Contents;
using Evergine.Common;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Settings for one export run: the profile, the output directory and the content directories
    /// searched for assets. The single-directory constructor wraps its argument in a one-element
    /// array.
    /// </summary>
    public class ExportContext
    {
        /// <summary>
        /// Gets the project profile path.
        /// </summary>
        public string EvergineProjectFilePath { get; }

        /// <summary>
        /// Gets the profile name.
        /// </summary>
        public string ProfileName { get; }

        /// <summary>
        /// Gets the project profile.
        /// </summary>
        public ProjectProfile ProjectProfile { get; }

        /// <summary>
        /// Gets export element output directory.
        /// </summary>
        public ContentDirectory Output { get; }

        /// <summary>
        /// Gets all content directories.
        /// </summary>
        public ContentDirectory[] Contents { get; }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportContext"/> class.
        /// </summary>
        /// <param name="profileName">The profile name.</param>
        /// <param name="projectProfile">The project profile.</param>
        /// <param name="outputDirectory">The output directory.</param>
        /// <param name="contentDirectory">The content directory.</param>
        public ExportContext(string profileName, ProjectProfile projectProfile, ContentDirectory outputDirectory, ContentDirectory contentDirectory)
            : this(profileName, projectProfile, outputDirectory, new[] { contentDirectory })
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportContext"/> class.
        /// </summary>
        /// <param name="profileName">The profile name.</param>
        /// <param name="projectProfile">The project profile.</param>
        /// <param name="outputDirectory">The output directory.</param>
        /// <param name="contentDirectories">The content directories.</param>
        public ExportContext(string profileName, ProjectProfile projectProfile, ContentDirectory outputDirectory, ContentDirectory[] contentDirectories)
        {
            // This overload leaves EvergineProjectFilePath null.
            this.ProfileName = profileName;
            this.ProjectProfile = projectProfile;
            this.Output = outputDirectory;
            // The array is stored by reference, so later changes to the caller's array show
            // through Contents.
            this.Contents = contentDirectories;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExportContext"/> class.
        /// </summary>
        /// <param name="weprojFilePath">Evergine weproj file path.</param>
        /// <param name="profileName">The profile name.</param>
        /// <param name="projectProfile">The project profile.</param>
        /// <param name="outputDirectory">The output directory.</param>
        /// <param name="contentDirectories">The content directories.</param>
        public ExportContext(string weprojFilePath, string profileName, ProjectProfile projectProfile, ContentDirectory outputDirectory, ContentDirectory[] contentDirectories)
        {
            // Only this overload sets EvergineProjectFilePath.
            this.EvergineProjectFilePath = weprojFilePath;
            this.ProfileName = profileName;
            this.ProjectProfile = projectProfile;
            this.Output = outputDirectory;
            this.Contents = contentDirectories;
        }
    }
}
