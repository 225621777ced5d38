/*
 * Groups the analyze, align and resolve subcommands under 'updates' and registers them as
 * transient services, which the container builds and injects here.
 */
using Evergine.Project.Cli.Sources;
using Microsoft.Extensions.DependencyInjection;
using System.CommandLine;

namespace Evergine.Project.Cli.Updates
{
    internal class UpdatesCommands : Command
    {
        public UpdatesCommands(
            AnalyzeCommand analyzeCommand,
            AlignmentCommand alignmentCommand,
            ResolveCommand resolveCommand)
            : base("updates", "Operations for fine control on project update operations")
        {
            this.AddCommand(analyzeCommand);
            this.AddCommand(alignmentCommand);
            this.AddCommand(resolveCommand);
        }

        /// <summary>
        /// Must run before BuildServiceProvider, because UpdatesCommands cannot be constructed
        /// without all three subcommands.
        /// </summary>
        public static void RegisterDependencies(ServiceCollection servicesCollection)
        {
            servicesCollection.AddTransient<UpdatesCommands>();
            servicesCollection.AddTransient<AnalyzeCommand>();
            servicesCollection.AddTransient<AlignmentCommand>();
            servicesCollection.AddTransient<ResolveCommand>();
        }
    }
}
