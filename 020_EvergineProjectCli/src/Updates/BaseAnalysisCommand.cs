/*
 * Shared base for analysis commands. AnalyzeAndWriteToOutputAsync loads the project into the
 * analyzer, asks the subclass for an update intent and analyzes it. It then either prints the full
 * result as JSON or writes only the NuGet and add-on suggestions to the --output file. Subclasses
 * supply the intent and may extend the options.
 */
using Evergine.Project.Updates;
using Evergine.Project.Updates.Intents;
using Evergine.Project.Updates.Models;
using Evergine.Project.Updates.Suggestions;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System.CommandLine;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Project.Cli.Updates
{
    internal abstract class BaseAnalysisCommand : Command
    {
        protected readonly DependenciesAnalyzer Analyzer;

        protected BaseAnalysisCommand(
            ProjectsService projectsService,
            ILogger logger,
            string name,
            string description)
            : base(name, description)
        {
            // The analyzer is built here rather than injected, with a new provider and scanner for
            // each command instance.
            this.Analyzer = new DependenciesAnalyzer(new SolutionProjectsProvider(), new XmlDependenciesScanner(), projectsService, logger);
            // Calls the virtual AddOptions from the constructor, so overrides run before the
            // derived constructor body and must not depend on its fields.
            this.AddOptions();
        }

        protected abstract Task<UpdateIntent> GetIntentAsync(string project);

        protected virtual void AddOptions()
        {
            this.AddOption(new Option<string>(new[] { "--output", "-o" })
            {
                Description = "analysis output file path",
                IsRequired = false,
            });
        }

        protected async Task AnalyzeAndWriteToOutputAsync(
            string project,
            string output)
        {
            await this.Analyzer.LoadProjectAsync(project);

            UpdateIntent intent = await this.GetIntentAsync(project);
            AnalysisResult suggestions = await this.Analyzer.AnalyzeAsync(intent);

            // An empty or whitespace output path prints everything to the console; any other value
            // writes the summary file, which ResolveCommand reads back through --input.
            if (string.IsNullOrWhiteSpace(output))
            {
                this.WriteToOutput(suggestions);
            }
            else
            {
                var summary = new SuggestionsSummary()
                {
                    NuGets = suggestions.Suggestions.OfType<NuGetPackageSuggestion>(),
                    AddOns = suggestions.Suggestions.OfType<EvergineAddOnSuggestion>(),
                };

                await System.IO.File.WriteAllTextAsync(output, JsonConvert.SerializeObject(summary));
            }
        }
    }
}
