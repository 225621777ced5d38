/*
 * Implements 'sources add', which records a named package source URI in the project's
 * configuration through a ConfigurationManager created for the project file.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using Evergine.Project.Configuration;

namespace Evergine.Project.Cli.Sources
{
    internal class AddCommand : Command
    {
        public AddCommand()
            : base("add", "Adds packages source to project configuration file")
        {
            this.AddOptions();
            this.Handler = CommandHandler.Create<string, string, string>(this.HandleAsync);
        }

        private void AddOptions()
        {
            this.AddArgument(new Argument<string>("name")
            {
                Description = "source name (unique)",
            });

            this.AddArgument(new Argument<string>("uri")
            {
                Description = "source URI",
            });
        }

        /// <summary>
        /// Runs synchronously and builds a new ConfigurationManager on each call from the project
        /// path bound from the root argument.
        /// </summary>
        private void HandleAsync(string project, string name, string uri)
        {
            var configuration = new ConfigurationManager(project);
            configuration.AddSource(name, uri);
        }
    }
}
