/*
 * Implements the "info" subcommand and its dependency registration. The handler reads the
 * installed project version from the projects service and the project model from the same service.
 * It then writes two fields to output: the version and the model's resources path.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using Microsoft.Extensions.DependencyInjection;

namespace Evergine.Project.Cli.Information
{
    internal class InfoCommand : Command
    {
        private readonly ProjectsService projectsService;

        public InfoCommand(ProjectsService projectsService)
            : base("info", "Project information")
        {
            this.projectsService = projectsService;

            this.Handler = CommandHandler.Create<string>(this.HandleAsync);
        }

        public static void RegisterDependencies(ServiceCollection servicesCollection)
        {
            _ = servicesCollection.AddTransient<InfoCommand>();
        }

        private async Task HandleAsync(string project)
        {
            // Only the first element of the returned tuple is used.
            var (projectVersion, _) = await this.projectsService.GetProjectVersionInstalled(project);
#pragma warning disable CA1062 // Validate arguments of public methods
            var projectModel = this.projectsService.GetProjectModel(project);
#pragma warning restore CA1062 // Validate arguments of public methods
            // The keys "version" and "contentPath" are the field names in the output, so anything
            // that reads the output depends on them.
            var infoData = new Dictionary<string, object>
            {
                { "version", projectVersion.Version },
                { "contentPath", projectModel.ResourcesPath },
            };

            this.WriteToOutput(infoData);
        }
    }
}
