/*
 * Implements the "list-core" subcommand, which prints the core add-ons reported by the add-on
 * service. These are the add-ons that the remove command refuses to modify.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;

namespace Evergine.Project.Cli.AddOns;

internal class ListCoreAddOnsCommand : Command
{
    private readonly EvergineAddOnsService addOnsService;

    public ListCoreAddOnsCommand(EvergineAddOnsService addOnsService)
        : base("list-core", "Lists core add-ons list")
    {
        this.addOnsService = addOnsService;

        this.Handler = CommandHandler.Create<string>(this.HandleAsync);
    }

    private Task HandleAsync(string project)
    {
        // The output comes from the add-on service alone, not from the project model.
        this.WriteToOutput(this.addOnsService.GetListOfCoreAddOns());

        return Task.CompletedTask;
    }
}
