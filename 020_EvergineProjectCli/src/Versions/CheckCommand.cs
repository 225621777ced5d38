/*
 * Implements 'versions check', which builds an EvergineVersion from the --nuget-version value and
 * the version service and prints its Installed value.
 */
using Evergine.Project.Models;
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;

namespace Evergine.Project.Cli.Versions
{
    internal class CheckCommand : Command
    {
        private readonly EvergineVersionService versionsService;

        public CheckCommand(EvergineVersionService versionsService)
            : base("check", "Checks that an engine version is installed")
        {
            this.versionsService = versionsService;

            AddOptions();

            // The --nuget-version option binds to the nugetVersion parameter by name, and project
            // comes from the root command's argument.
            this.Handler = CommandHandler.Create<string, string>(this.HandleAsync);
        }

        private void AddOptions()
        {
            this.AddOption(new Option<string>(new[] { "--nuget-version", "-nv" })
            {
                Description = "package version",
                IsRequired = true,
            });
        }

        private void HandleAsync(string project, string nugetVersion)
        {
            var engineVersion = new EvergineVersion(nugetVersion, this.versionsService);
            this.WriteToOutput(engineVersion.Installed);
        }
    }
}
