/*
 * Describes a project template with its tags, flags and profiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace Evergine.Project.Models
{
    public class ProjectTemplate
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public string[] Tags { get; set; }

        public bool IsEnabled { get; set; }

        public bool IsRequired { get; set; }

        /// <summary>
        /// A null list gives a null comparison, which is false; two or more profiles give true.
        /// </summary>
        [JsonIgnore]
        public bool IsMultiProfile => this.Profiles?.Count() > 1;

        [Obsolete("Use Profiles instead")]
        public ProjectProfile Profile { get; set; }

        public List<ProjectProfile> Profiles { get; set; }
    }
}
