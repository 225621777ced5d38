/*
 * Keeps a user-edited list of package source URIs as a JSON array in a hidden ".evergine" folder
 * under the user profile, and supplies default sources from a JSON settings file named after this
 * assembly. The constructor reads that settings file, and both the sources file path and the
 * defaults come from it.
 */
using Evergine.Project.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Extensions.Configuration;

namespace Evergine.Project
{
    public class DefaultEvergineSourcesService : EvergineSourcesService
    {
        private readonly Settings settings;

        private string baseSourcesPath;

        public DefaultEvergineSourcesService()
        {
            this.baseSourcesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".evergine");
            if (!Directory.Exists(this.baseSourcesPath))
            {
                // The Hidden attribute is set only when the folder is first created.
                Directory.CreateDirectory(this.baseSourcesPath).Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }

            // e.g. an assembly at "bin/App.dll" reads "bin/App.dll.json"; the file is required, so
            // a missing one throws.
            string settingsFilePath = this.GetType().Assembly.Location + ".json";
            var configuration = new ConfigurationBuilder()
                    .SetBasePath(System.IO.Path.GetDirectoryName(settingsFilePath))
                    .AddJsonFile(System.IO.Path.GetFileName(settingsFilePath), false)
                    .Build();

            this.settings = configuration.Get<Settings>();
            // From here the field names the sources file inside the folder, not the folder.
            this.baseSourcesPath = Path.Combine(this.baseSourcesPath, this.settings.SourcesFileName);
        }

        public override List<string> GetDefaultSources()
        {
            return this.settings.DefaultSources.ToList();
        }

        public override List<string> GetSourcesUri()
        {
            if (File.Exists(this.baseSourcesPath))
            {
                var content = File.ReadAllText(this.baseSourcesPath);
                // A file holding JSON null gives an empty list.
                return Newtonsoft.Json.JsonConvert.DeserializeObject<List<string>>(content) ?? new List<string>();
            }
            else
            {
                return new List<string>();
            }
        }

        public override void SaveSourcesUri(List<string> sources)
        {
            var content = Newtonsoft.Json.JsonConvert.SerializeObject(sources);
            // Replaces the whole file; the folder was created by the constructor.
            File.WriteAllText(this.baseSourcesPath, content);
        }
    }
}
