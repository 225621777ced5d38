/*
 * Groups the package source subcommands under 'sources' and registers them as transient services,
 * which the container then injects into this constructor.
 */
using System.CommandLine;
using Microsoft.Extensions.DependencyInjection;

namespace Evergine.Project.Cli.Sources
{
    internal class SourcesCommand : Command
    {
        public SourcesCommand(
            ListCommand listCommand,
            AddCommand addCommand,
            RemoveCommand removeCommand)
            : base("sources", "Operations with package sources")
        {
            this.AddCommand(listCommand);
            this.AddCommand(addCommand);
            this.AddCommand(removeCommand);
        }

        /// <summary>
        /// Inside this namespace, ListCommand and AddCommand resolve to the Sources types, not to
        /// the Profiles types of the same names.
        /// </summary>
        public static void RegisterDependencies(ServiceCollection servicesCollection)
        {
            servicesCollection.AddTransient<SourcesCommand>();
            servicesCollection.AddTransient<ListCommand>();
            servicesCollection.AddTransient<AddCommand>();
            servicesCollection.AddTransient<RemoveCommand>();
        }
    }
}
