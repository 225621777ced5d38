/*
 * Extends the default sources service with the extra sources stored in a project's
 * Evergine.config. UseProjectFile loads a snapshot of that configuration, and GetSourcesUri
 * appends its URIs after those from the base class. The snapshot is not refreshed, so sources
 * added to the file later only appear after UseProjectFile is called again.
 */
using System;
using System.Collections.Generic;

namespace Evergine.Project.Configuration
{
    public class ProjectConfigurationEvergineSourcesService : DefaultEvergineSourcesService
    {
        /// <summary>
        /// Stays null until UseProjectFile runs; GetSourcesUri throws while it is null.
        /// </summary>
        private EvergineConfiguration configuration;

        public ProjectConfigurationEvergineSourcesService()
            : base()
        {
        }

        public ProjectConfigurationEvergineSourcesService(string weproj)
            : this()
        {
            this.UseProjectFile(weproj);
        }

        public override List<string> GetSourcesUri()
        {
            this.CheckConfiguration();
            var result = base.GetSourcesUri();
            result.AddRange(this.configuration.Sources.Values);
            return result;
        }

        public void UseProjectFile(string weproj)
        {
            var manager = new ConfigurationManager(weproj);
            this.configuration = manager.GetConfiguration();
        }

        protected override string GetExplicitSourceNameByUri(string uri)
        {
            // Returns the key of the first entry whose URI is exactly equal to the given one, or
            // null when no configured source has that URI.
            foreach (var source in this.configuration.Sources)
            {
                if (source.Value == uri)
                {
                    return source.Key;
                }
            }

            return null;
        }

        private void CheckConfiguration()
        {
            if (this.configuration == null)
            {
                throw new InvalidOperationException("You need to load a configuration file first");
            }
        }
    }
}
