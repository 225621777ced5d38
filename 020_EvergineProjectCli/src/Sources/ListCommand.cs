/*
 * Implements 'sources list', which prints as JSON the sources returned by the shared singleton
 * sources service, already pointed at the project file by the startup middleware.
 */
using Evergine.Project.Models;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using System.Threading.Tasks;

namespace Evergine.Project.Cli.Sources
{
    internal class ListCommand : Command
    {
        private readonly EvergineSourcesService sourcesService;

        public ListCommand(EvergineSourcesService sourcesService)
            : base("list", "List package sources")
        {
            this.sourcesService = sourcesService;
            // The parameterless delegate type means the handler binds no arguments or options.
            this.Handler = CommandHandler.Create(new HandlerDelegate(this.HandleAsync));
        }

        private delegate Task HandlerDelegate();

        private async Task HandleAsync()
        {
            var output = await this.sourcesService.GetSourcesAsync();
            this.WriteToOutput(output);
        }
    }
}
