/*
 * Groups the add-on subcommands under "addons" and registers them for dependency injection. Each
 * subcommand arrives through the constructor, so all of them must be registered before
 * AddOnsCommand is resolved.
 */
using System.CommandLine;
using Microsoft.Extensions.DependencyInjection;

namespace Evergine.Project.Cli.AddOns;

internal class AddOnsCommand : Command
{
    public AddOnsCommand(SearchCommand searchCommand, ListCommand listCommand, AddCommand addCommand, RemoveCommand removeCommand, UpdateCommand updateCommand, ListCoreAddOnsCommand listCoreAddOnsCommand)
        : base("addons", "Operations with project add-ons")
    {
        this.AddCommand(searchCommand);
        this.AddCommand(listCommand);
        this.AddCommand(addCommand);
        this.AddCommand(removeCommand);
        this.AddCommand(updateCommand);
        this.AddCommand(listCoreAddOnsCommand);
    }

    /// <summary>
    /// Every registration is transient, so UpdateCommand receives a separate AddCommand instance
    /// from the one attached as the "add" subcommand.
    /// </summary>
    public static void RegisterDependencies(ServiceCollection servicesCollection)
    {
        _ = servicesCollection.AddTransient<AddOnsCommand>();
        _ = servicesCollection.AddTransient<SearchCommand>();
        _ = servicesCollection.AddTransient<ListCommand>();
        _ = servicesCollection.AddTransient<AddCommand>();
        _ = servicesCollection.AddTransient<RemoveCommand>();
        _ = servicesCollection.AddTransient<UpdateCommand>();
        _ = servicesCollection.AddTransient<ListCoreAddOnsCommand>();
    }
}
