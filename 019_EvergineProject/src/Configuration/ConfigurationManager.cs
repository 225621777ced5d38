/*
 * Reads and writes Evergine.config, a JSON file in the same directory as a given project file that
 * maps source names to URIs. The constructor rejects a path that is missing or that
 * AssetsHelper.GetProjectModel cannot load. AddSource and RemoveSource each load the whole
 * configuration, change one entry and rewrite the entire file.
 */
using System;
using System.IO;
using Evergine.Project.Utils;
using Newtonsoft.Json;

namespace Evergine.Project.Configuration
{
    public class ConfigurationManager
    {
        private const string ConfigurationFileName = "Evergine.config";
        private readonly string weproj;

        public ConfigurationManager(string weproj)
        {
            this.CheckProjectFile(weproj);
            this.weproj = weproj;
        }

        /// <summary>
        /// Returns a new empty configuration when Evergine.config is absent or holds the JSON
        /// literal null, so callers never receive null. Because it is virtual, an override also
        /// changes what AddSource and RemoveSource start from.
        /// </summary>
        public virtual EvergineConfiguration GetConfiguration()
        {
            var filePath = this.GetConfigurationFilePath(this.weproj);
            if (!File.Exists(filePath))
            {
                return new EvergineConfiguration();
            }

            var serializer = new JsonSerializer();
            using var file = File.OpenRead(filePath);
            using var sr = new StreamReader(file);
            using JsonReader reader = new JsonTextReader(sr);

            return serializer.Deserialize<EvergineConfiguration>(reader) ?? new EvergineConfiguration();
        }

        public void AddSource(string name, string uri)
        {
            var configuration = this.GetConfiguration();
            // The indexer adds a new name or replaces an existing one, so adding the same name
            // twice keeps only the second URI.
            configuration.Sources[name] = uri;
            this.SaveConfiguration(configuration);
        }

        public void RemoveSource(string name)
        {
            var configuration = this.GetConfiguration();
            // Removing a name that is not present changes nothing, but the file is still
            // rewritten.
            configuration.Sources.Remove(name);
            this.SaveConfiguration(configuration);
        }

        private void SaveConfiguration(EvergineConfiguration configuration)
        {
            var filePath = this.GetConfigurationFilePath(this.weproj);
            var serializer = new JsonSerializer
            {
                Formatting = Formatting.Indented,
            };

            // FileMode.Create truncates an existing file, so its old contents are fully replaced.
            using var file = File.Open(filePath, FileMode.Create, FileAccess.Write);
            using var sw = new StreamWriter(file);
            using JsonWriter writer = new JsonTextWriter(sw);
            serializer.Serialize(writer, configuration);
        }

        private string GetConfigurationFilePath(string weproj)
        {
            var path = Path.GetDirectoryName(weproj);
            return Path.Combine(path, ConfigurationFileName);
        }

        private void CheckProjectFile(string weproj)
        {
            if (!File.Exists(weproj))
            {
                throw new FileNotFoundException(weproj);
            }

            var isValidProject = false;
            // An exception of any type while loading the project model leaves the flag false and
            // is turned into the InvalidOperationException below.
            try
            {
                AssetsHelper.GetProjectModel(weproj);
                isValidProject = true;
            }
            catch
            {
            }

            if (!isValidProject)
            {
                throw new InvalidOperationException($"{weproj} file is not a valid project file");
            }
        }
    }
}
