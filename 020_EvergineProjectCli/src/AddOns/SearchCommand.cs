/*
 * Implements the "search" subcommand, which lists the add-ons available from the add-on service.
 * InternalHandleAsync returns the raw list without printing it, which lets the add command reuse
 * it to validate a name and version. HandleAsync prints the same list.
 */
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using Evergine.Project.Models;

namespace Evergine.Project.Cli.AddOns
{
    internal class SearchCommand : Command
    {
        private readonly EvergineAddOnsService packageService;

        public SearchCommand(EvergineAddOnsService packageService)
            : base("search", "Searchs add-ons that are available")
        {
            this.packageService = packageService;

            this.Handler = CommandHandler.Create<string>(this.HandleAsync);
        }

        internal Task<IEnumerable<EvergineAddOn>> InternalHandleAsync()
        {
            // The service's task is returned directly, without awaiting it here.
            return this.packageService.GetAvailableAddOns();
        }

        private async Task HandleAsync(string project)
        {
            var packages = await this.InternalHandleAsync();
            this.WriteToOutput(packages);
        }
    }
}
