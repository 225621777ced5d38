using System.Threading.Tasks;

namespace Evergine.Project.Updates
{
    /// <summary>
    /// Retrieves the list of dependencies in a project file using NuGet as the dependency manager.
    /// </summary>
    public interface INuGetDependenciesScanner
    {
        /// <summary>
        /// Retrieves the list of dependencies on the given project file.
        /// </summary>
        /// <param name="projectFilePath">The target project file path to analyze.</param>
        /// <returns>A Task containing the list of dependencies on the given project file.</returns>
        Task<Models.ProjectDependencies> GetDependenciesAsync(string projectFilePath);
    }
}
