/*
 * Copies Id, Version and LocalPath between this model and Evergine.Common.ProjectAddOn in both
 * directions.
 */
namespace Evergine.Project.Models
{
    public class ProjectAddOn
    {
        public string Id { get; set; }

        public string Version { get; set; }

        public string LocalPath { get; set; }

        public static ProjectAddOn MapFrom(Evergine.Common.ProjectAddOn package)
        {
            return new ProjectAddOn
            {
                Id = package.Id,
                LocalPath = package.LocalPath,
                Version = package.Version,
            };
        }

        public static Evergine.Common.ProjectAddOn MapTo(ProjectAddOn addOn)
        {
            return new Evergine.Common.ProjectAddOn
            {
                Id = addOn.Id,
                LocalPath = addOn.LocalPath,
                Version = addOn.Version,
            };
        }
    }
}
