#if EVERGINE_ASSETS
using Evergine.Assets.Exporters;
#endif

using Evergine.Project.Models;

using System;

using System.Collections.Generic;

using System.IO;

using System.Linq;

namespace Evergine.Project

{
    /// <summary>
    /// Static helpers that read and write the YAML project file through the common serializer and
    /// gather assets from content folders.
    /// </summary>
    public static class AssetsHelper
    {
#if EVERGINE_ASSETS
        // Super hacked version to find any asset in Content folder and register it
        public static Dictionary<Guid, AssetItem> GetAssets(params string[] contentDirectories)
        {
            var result = new Dictionary<Guid, AssetItem>();
            foreach (var contentDirectory in contentDirectories)
            {
                var assets = AssetExporterManager.ExtractAssets(new Assets.Contents.ContentDirectory(contentDirectory));
                foreach (var asset in assets.EnumerateAllAssets())
                {
                    // When several content folders hold the same asset id, the first folder listed
                    // wins and later duplicates are ignored.
                    if (!result.ContainsKey(asset.Id))
                    {
                        result[asset.Id] = asset;
                    }
                }
            }

            return result;
        }
#endif

        public static Common.ProjectProfile GetProfile(string weproj, string profileName)
        {
            var projectModel = GetProjectModel(weproj);
            // Returns null when no profile has exactly this name; the match is case-sensitive.
            return projectModel.Profiles.FirstOrDefault(x => x.Name == profileName);
        }

        public static Common.ProjectModel GetProjectModel(string weproj)
        {
            Common.Serialization.SerializerYaml serializer = (Common.Serialization.SerializerYaml)Common.Serialization.SerializerYaml.GetSerializer<Common.ProjectModel>();
            using (FileStream stream = File.OpenRead(weproj))
            {
                return (Common.ProjectModel)serializer.Deserialize(stream, typeof(Common.ProjectModel));
            }
        }

        public static void SaveProjectModel(Common.ProjectModel projectModel, string weproj)
        {
            Common.Serialization.SerializerYaml serializer = (Common.Serialization.SerializerYaml)Common.Serialization.SerializerYaml.GetSerializer<Common.ProjectModel>();
            // FileMode.Create truncates an existing file, so a failure during serialization leaves
            // the project file partly written.
            using (FileStream stream = File.Open(weproj, FileMode.Create, FileAccess.Write))
            {
                serializer.Serialize(stream, projectModel);
            }
        }
    }
}
