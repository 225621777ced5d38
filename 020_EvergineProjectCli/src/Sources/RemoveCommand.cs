/*
 * Implements 'sources remove', which deletes the named package source from the project's
 * configuration through a ConfigurationManager created for the project file.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using Evergine.Project.Configuration;

namespace Evergine.Project.Cli.Sources
{
    internal class RemoveCommand : Command
    {
        public RemoveCommand()
            : base("remove", "Removes packages source from project configuration file")
        {
            this.AddOptions();
            this.Handler = CommandHandler.Create<string, string>(this.HandleAsync);
        }

        private void AddOptions()
        {
            this.AddArgument(new Argument<string>("name")
            {
                Description = "source name (unique)",
            });
        }

        /// <summary>
        /// name is the positional argument declared above; project comes from the root command's
        /// argument by name.
        /// </summary>
        private void HandleAsync(string project, string name)
        {
            var configuration = new ConfigurationManager(project);
            configuration.RemoveSource(name);
        }
    }
}
