/*
 * Reads package references directly from a project file's XML, without restore data, and returns
 * them in an already completed task. Each PackageReference element gives one entry with a trimmed
 * name and version, marked as core when the whitelist contains its name.
 */
using Evergine.Project.Updates.Models;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evergine.Project.Updates
{
    public class XmlDependenciesScanner : INuGetDependenciesScanner
    {
        public Task<ProjectDependencies> GetDependenciesAsync(string projectFilePath)
        {
            var document = XDocument.Load(projectFilePath);
            // Using the root's default namespace lets the same lookup find elements both in a
            // project file with a namespace and in one without.
            var documentNamespace = document.Root.GetDefaultNamespace().NamespaceName;
            var packableElements = document.Descendants(XName.Get("PackageReference", documentNamespace)).ToList();

            ProjectDependencies dependencies = new ProjectDependencies();

            foreach (var packageReference in packableElements)
            {
                var packageName = packageReference.Attribute("Include")?.Value;
                var packageVersion = packageReference.Attribute("Version")?.Value;

                // The version may be written as an attribute or as a child element; the attribute
                // is used when it is present and not empty.
                if (string.IsNullOrEmpty(packageVersion))
                {
                    packageVersion = packageReference.Elements().FirstOrDefault(sub => sub.Name == XName.Get("Version", documentNamespace))?.Value;
                }

                packageName = packageName?.Trim();
                packageVersion = packageVersion?.Trim();

                // When Include is missing, the name stays null, and the entry is still added.
                var library = new PackageReference(packageName, packageVersion)
                {
                    IsCorePackage = EvergineCoreDependencies.NuGetWhiteList.Contains(packageName),
                };

                dependencies.PackageReferences.Add(library);
            }

            return Task.FromResult(dependencies);
        }
    }
}
