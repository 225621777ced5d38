/*
 * Implements 'updates resolve'. It reads a suggestions summary JSON file of the kind written by
 * the analysis commands' --output and merges its NuGet and add-on suggestions into one list, NuGet
 * entries first. It then passes that list and the project path to the suggestions resolver.
 */
using Evergine.Project.Updates;
using Evergine.Project.Updates.Suggestions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Project.Cli.Updates
{
    internal class ResolveCommand : Command
    {
        private readonly SuggestionsResolver resolver;

        public ResolveCommand(
            ProjectsService projectsService,
            ILogger<AnalyzeCommand> logger)
            : base("resolve", "Resolves analysis suggestions over a project")
        {
            // The resolver is created once per command instance, with its own CsprojService.
            this.resolver = new SuggestionsResolver(projectsService, new CsprojService(), logger);
            this.AddOptions();

            this.Handler = CommandHandler.Create<string, string>(this.HandleAsync);
        }

        private void AddOptions()
        {
            this.AddOption(new Option<string>(new[] { "--input", "-i" })
            {
                Description = "suggestions input file",
                IsRequired = true,
            });
        }

        private async Task HandleAsync(
            string project,
            string input)
        {
            // A missing file throws; CustomExceptionHandler reports it and sets exit code 1.
            if (!File.Exists(input))
            {
                throw new InvalidOperationException("Could not find suggestions file at " + input);
            }

            var text = await File.ReadAllTextAsync(input);
            var summary = JsonConvert.DeserializeObject<SuggestionsSummary>(text);

            var suggestions = new List<Suggestion>();
            // The null-conditional check skips lists that are absent from the JSON or empty; for
            // example a file with only AddOns adds just those.
            if (summary.NuGets?.Any() == true)
            {
                suggestions.AddRange(summary.NuGets);
            }

            if (summary.AddOns?.Any() == true)
            {
                suggestions.AddRange(summary.AddOns);
            }

            await this.resolver.ResolveAsync(project, suggestions);
        }
    }
}
