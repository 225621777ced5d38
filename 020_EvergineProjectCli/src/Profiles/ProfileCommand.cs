/*
 * Groups the profile subcommands under 'profiles' and registers them in the dependency container.
 * The container builds each subcommand and passes it into this constructor, so
 * RegisterDependencies must run before ProfileCommand is resolved.
 */
using System.CommandLine;
using Microsoft.Extensions.DependencyInjection;

namespace Evergine.Project.Cli.Profiles
{
    internal class ProfileCommand : Command
    {
        public ProfileCommand(
            ListCommand listCommand,
            SearchCommand searchCommand,
            AddCommand addCommand,
            RemoveCommand removeCommand,
            UpdateCommand updateCommand)
            : base("profiles", "Operations with project profiles")
        {
            this.AddCommand(listCommand);
            this.AddCommand(searchCommand);
            this.AddCommand(addCommand);
            this.AddCommand(removeCommand);
            this.AddCommand(updateCommand);
        }

        /// <summary>
        /// Transient registrations give a fresh command on each resolve; ProfileCommand cannot be
        /// constructed unless all five subcommands are registered here.
        /// </summary>
        public static void RegisterDependencies(ServiceCollection servicesCollection)
        {
            servicesCollection.AddTransient<ProfileCommand>();
            servicesCollection.AddTransient<ListCommand>();
            servicesCollection.AddTransient<SearchCommand>();
            servicesCollection.AddTransient<AddCommand>();
            servicesCollection.AddTransient<RemoveCommand>();
            servicesCollection.AddTransient<UpdateCommand>();
        }
    }
}
