/*
 * Converts a project between this model and Evergine.Common.ProjectModel, copying ResourcesPath
 * and mapping every add-on and profile through their own MapFrom and MapTo.
 */
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Project.Models
{
    public class ProjectModel
    {
        /// <summary>
        /// Lists start empty, so the mapping methods can append with AddRange.
        /// </summary>
        public List<ProjectProfile> Profiles { get; set; } = new List<ProjectProfile>();

        public List<ProjectAddOn> Packages { get; set; } = new List<ProjectAddOn>();

        public string ResourcesPath { get; set; }

        public static ProjectModel MapFrom(Evergine.Common.ProjectModel project)
        {
            var result = new ProjectModel
            {
                ResourcesPath = project.ResourcesPath,
            };

            result.Packages.AddRange(project.Packages.Select(ProjectAddOn.MapFrom));
            result.Profiles.AddRange(project.Profiles.Select(ProjectProfile.MapFrom));

            return result;
        }

        public static Evergine.Common.ProjectModel MapTo(ProjectModel project)
        {
            var result = new Evergine.Common.ProjectModel
            {
                ResourcesPath = project.ResourcesPath,
            };

            result.Packages.AddRange(project.Packages.Select(ProjectAddOn.MapTo));
            result.Profiles.AddRange(project.Profiles.Select(ProjectProfile.MapTo));

            return result;
        }
    }
}
