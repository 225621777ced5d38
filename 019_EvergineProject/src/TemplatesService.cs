/*
 * Loads the list of project templates from a JSON file and serializes template lists back to JSON.
 * The file is looked up first under the given base path, then by its bare name relative to the
 * current working directory. After loading, single-profile templates get their Profile copied into
 * Profiles, so callers can read Profiles alone.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Evergine.Project.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evergine.Project
{
    public class TemplatesService
    {
        private readonly JsonSerializerSettings jsonSettings;

        public string TemplatesFileName { get; set; } = "templates.json";

        public TemplatesService()
        {
            this.jsonSettings = new JsonSerializerSettings()
            {
                NullValueHandling = NullValueHandling.Ignore,
                Formatting = Formatting.Indented,
            };
        }

        public List<ProjectTemplate> GetTemplates(string baseTemplatesPath)
        {
            var filePath = Path.Combine(baseTemplatesPath, this.TemplatesFileName);

            // The second attempt uses the bare file name, which resolves against the process's
            // current directory.
            if (this.TryReadData(filePath, out var templates) ||
                this.TryReadData(this.TemplatesFileName, out templates))
            {
                templates.ForEach(t =>
                {
                    // Templates that already have a non-empty Profiles list are left unchanged;
                    // multi-profile templates are never touched.
                    if (!t.IsMultiProfile && (t.Profiles?.Any() != true) && t.Profile != null)
                    {
                        t.Profiles = new List<ProjectProfile> { t.Profile };
                    }
                });

                return templates;
            }
            else
            {
                // Null, not an empty list, when neither file exists.
                return null;
            }
        }

        internal string SerializeTemplates(IEnumerable<ProjectTemplate> templates)
        {
            var sb = new StringBuilder(256);
            var sw = new StringWriter(sb, CultureInfo.InvariantCulture);
            // Only the Formatting setting is copied from jsonSettings onto the writer; the
            // serializer itself is created with default settings.
            JsonSerializer jsonSerializer = JsonSerializer.CreateDefault();
            using (var jsonWriter = new JsonTextWriter(sw))
            {
                jsonWriter.Formatting = this.jsonSettings.Formatting;
                jsonWriter.IndentChar = ' ';
                jsonWriter.Indentation = 2;
                jsonSerializer.Serialize(jsonWriter, templates, typeof(ProjectTemplate));
            }

            return sw.ToString();
        }

        private bool TryReadData(string filePath, out List<ProjectTemplate> templates)
        {
            if (File.Exists(filePath))
            {
                var json = File.ReadAllText(filePath);
                // Null properties are ignored while reading, so missing JSON members keep their
                // default values.
                templates = JsonConvert.DeserializeObject<List<ProjectTemplate>>(json, this.jsonSettings);

                return true;
            }

            templates = null;
            return false;
        }
    }
}
