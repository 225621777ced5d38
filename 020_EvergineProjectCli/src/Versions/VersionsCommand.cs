/*
 * Groups engine version subcommands under 'versions' and registers them as transient services so
 * the container can inject CheckCommand here.
 */
using Evergine.Project.Cli.Sources;
using Microsoft.Extensions.DependencyInjection;
using System.CommandLine;

namespace Evergine.Project.Cli.Versions
{
    internal class VersionsCommand : Command
    {
        public VersionsCommand(
            CheckCommand checkCommand)
            : base("versions", "Operations to manage engine versions")
        {
            this.AddCommand(checkCommand);
        }

        public static void RegisterDependencies(ServiceCollection servicesCollection)
        {
            servicesCollection.AddTransient<VersionsCommand>();
            servicesCollection.AddTransient<CheckCommand>();
        }
    }
}
