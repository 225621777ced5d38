/*
 * Holds a project's package references and exposes them as read-only collections, either all of
 * them or only those that are not transitive.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Project.Updates.Models
{
    public class ProjectDependencies
    {
        internal readonly List<PackageReference> PackageReferences;

        public ProjectDependencies()
        {
            this.PackageReferences = new List<PackageReference>();
        }

        public IReadOnlyCollection<PackageReference> ExplicitLibraries
        {
            get
            {
                // ToList copies the filtered items, so each read returns a fresh snapshot that
                // later additions do not change.
                return this.PackageReferences.Where(lib => !lib.IsTransitive).ToList().AsReadOnly();
            }
        }

        public IReadOnlyCollection<PackageReference> AllLibraries
        {
            get
            {
                return this.PackageReferences.AsReadOnly();
            }
        }
    }
}
