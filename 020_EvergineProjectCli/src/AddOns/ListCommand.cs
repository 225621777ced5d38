/*
 * Implements the "list" subcommand, which loads the project model from the project path and writes
 * its Packages collection to output.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;

namespace Evergine.Project.Cli.AddOns
{
    internal class ListCommand : Command
    {
        public ListCommand()
            : base("list", "Lists project add-ons")
        {
            this.Handler = CommandHandler.Create<string>(this.HandleAsync);
        }

        private Task HandleAsync(string project)
        {
            var projectModel = AssetsHelper.GetProjectModel(project);
            this.WriteToOutput(projectModel.Packages);

            // The work is synchronous; a completed task satisfies the handler's async signature.
            return Task.CompletedTask;
        }
    }
}
