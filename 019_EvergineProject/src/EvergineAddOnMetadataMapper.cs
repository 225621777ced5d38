using Evergine.Project.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Project
{
    /// <summary>
    /// Maps a manifest model to a standard metadata supported by NuGet Nuspec configuration
    /// </summary>
    /// <remarks>
    /// The NuGet Nuspec supports this metadata https://docs.microsoft.com/en-us/nuget/reference/nuspec
    /// <!--
    /// 
    /// <author>
    ///   The authors of the package, to be shown on nuget.org. Should be a comma-delimited list of usernames matching the nuget.org accounts of the authors. 
    /// </author>
    /// <owners>
    ///  The users who can publish new revisions of the package to NuGet.org. Only these users can publish new revision of the package. 
    /// </owners>
    /// <summary>
    /// The short description of the package that shows up in Visual Studio's Manage NuGet Packages dialog. 
    /// This is a legacy element whose default value is defined by "description". Use "description" instead. 
    /// </summary>
    /// <description>
    /// The description of the package, to be shown in Visual Studio's Manage NuGet Packages dialog and on nuget.org.
    /// </description>
    /// <icon>images\icon.png</icon>
    /// <tags>package-tag anotherTag</tags>
    /// -->
    /// </remarks>
    public static class EvergineAddOnMetadataMapper
    {
        /// <summary>
        /// Maps to Metadata.Authors
        /// </summary>
        internal const string AuthorsKey = "authors";

        /// <summary>
        /// Maps to Metadata.Owners
        /// </summary>
        internal const string OwnersKey = "owners";

        /// <summary>
        /// Maps to Metadata.Description
        /// </summary>
        internal const string DescriptionKey = "description";

        /// <summary>
        /// Maps to Metadata.Icon
        /// </summary>
        internal const string IconKey = "icon";

        /// <summary>
        /// Maps to Metadata.Tags
        /// </summary>
        internal const string TagsKey = "tags";

        /// <summary>
        /// Maps to Metadata.NuGets of any addon
        /// </summary>
        internal const string NuGetsKey = "nugets";

        /// <summary>
        /// Maps from Evergine AO to metadata
        /// </summary>
        /// <param name="model">The add-on specification to be transformed into a standard metadata information</param>
        /// <returns>A dictionary with metadata Key/Value information about an EvergineAO</returns>
        public static IDictionary<string, string> ToMetadata(AddOnSpecificationModel model)
        {
            // Adding null values is allowed in a Dictionary; only a null key would throw.
            return new Dictionary<string, string>()
            {
                { AuthorsKey, model.Authors },
                { OwnersKey, model.Owners },
                { DescriptionKey, model.Description },
                { IconKey, model.Icon },
                { TagsKey, model.Tags == null ? null : string.Join(",", model.Tags) },
                { NuGetsKey, model.Nugets == null ? null : string.Join(",", model.Nugets) },
            };
        }

        /// <summary>
        /// Maps from a metadata information to a <see cref="AddOnSpecificationModel"/>
        /// </summary>
        /// <param name="metadata">Metadata information related to an add-on</param>
        /// <returns>A model</returns>
        public static AddOnSpecificationModel FromMetadata(IDictionary<string, string> metadata)
        {
            AddOnSpecificationModel model = new AddOnSpecificationModel();
            // Missing keys leave the model's defaults in place.
            if (metadata.TryGetValue(AuthorsKey, out string authors))
            {
                model.Authors = authors;
            }

            if (metadata.TryGetValue(OwnersKey, out string owners))
            {
                model.Owners = owners;
            }

            if (metadata.TryGetValue(DescriptionKey, out string description))
            {
                model.Description = description;
            }

            if (metadata.TryGetValue(IconKey, out string icon))
            {
                model.Icon = icon;
            }

            if (metadata.TryGetValue(TagsKey, out string tags) && tags != null)
            {
                // Empty items are dropped, so "a,,b" gives two tags; a null value for a present
                // key is ignored.
                model.Tags = tags.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }

            if (metadata.TryGetValue(NuGetsKey, out string nugets) && nugets != null)
            {
                model.Nugets = nugets.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            }

            return model;
        }
    }
}
