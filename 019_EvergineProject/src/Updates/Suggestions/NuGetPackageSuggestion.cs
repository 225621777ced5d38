/*
 * Suggests a NuGet package change for one project, recording whether the package is new, can be
 * applied automatically and has an explicit version.
 */
using Evergine.Project.Updates.Models;

namespace Evergine.Project.Updates.Suggestions
{
    public class NuGetPackageSuggestion : Suggestion
    {
        public SolutionProject Project { get; set; }

        public bool IsNewPackage { get; set; }

        public PackageReference Package { get; set; }

        public bool CanBeAddedAutomatically { get; set; }

        public bool HasExplicitVersion { get; set; }

        public bool HasVersionMismatch
        {
            get
            {
                if (this.IsNewPackage)
                {
                    return false;
                }

                // This is a plain string comparison: an installed 1.0 against a recommended 1.0.0
                // counts as a mismatch, and so does a missing package when a version is
                // recommended.
                return this.Package?.Version != this.RecommendedVersion;
            }
        }
    }
}
