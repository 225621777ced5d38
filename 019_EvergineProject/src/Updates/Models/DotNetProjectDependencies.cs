/*
 * Builds package references from a restore lock file. Each library is marked as core when the
 * whitelist contains its name, and as transitive when the root project's declared dependencies
 * don't name it. The constructor does all the work: it stores the graph and the lock file, then
 * turns each lock file library into one entry.
 */
using NuGet.ProjectModel;
using System.Linq;

namespace Evergine.Project.Updates.Models
{
    internal class DotNetProjectDependencies : ProjectDependencies
    {
        public DotNetProjectDependencies(DependencyGraphSpec dependencyGraph, LockFile lockFile)
        {
            this.Graph = dependencyGraph;
            this.LockFile = lockFile;

            // This call must come after the two assignments, because extraction reads both
            // properties; the base constructor has already created the list that it fills.
            this.ExtractLibraries();
        }

        public DependencyGraphSpec Graph { get; private set; }

        public LockFile LockFile { get; private set; }

        private void ExtractLibraries()
        {
            foreach (var lockFileLibrary in this.LockFile.Libraries)
            {
                // Only the root project's first target framework is checked. When graph, project
                // or framework is missing, the comparison yields null, so the library is treated
                // as explicit.
                var project = this.Graph.Restore.Any() ? this.Graph.GetProjectSpec(this.Graph.Restore.First()) : this.Graph.Projects.FirstOrDefault();
                // Example: the root project declares only A, and the lock file holds A and B. For
                // A, Any returns true, so it is not transitive; for B, Any returns false, so it is
                // transitive.
                var isTransitive =
                    project?.TargetFrameworks.FirstOrDefault()?.Dependencies?.Any(dependency => dependency.Name == lockFileLibrary.Name) == false;

                this.PackageReferences.Add(new PackageReference(lockFileLibrary.Name, lockFileLibrary.Version.ToString())
                {
                    IsTransitive = isTransitive,
                    IsCorePackage = EvergineCoreDependencies.NuGetWhiteList.Contains(lockFileLibrary.Name),
                });
            }
        }
    }
}
