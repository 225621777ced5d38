/*
 * Implements the "add" subcommand, which installs an Evergine add-on at an exact NuGet version.
 * The handler first loads the project into a dependency analyzer. It then asks the add-on search
 * command for the available add-ons and keeps the one whose name and version both match. That
 * match becomes an update intent, which the analyzer turns into suggestions that a resolver
 * applies to the project. NuGet suggestions that need manual handling are printed as warnings, and
 * the add-on update command calls this same handler.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using Evergine.Project.Models;
using Evergine.Project.Updates;
using Evergine.Project.Updates.Intents;
using Evergine.Project.Updates.Models;
using Evergine.Project.Updates.Suggestions;
using Microsoft.Extensions.Logging;

namespace Evergine.Project.Cli.AddOns
{
    internal class AddCommand : Command
    {
        private readonly ProjectsService projectsService;
        private readonly DependenciesAnalyzer analyzer;
        private readonly SearchCommand searchCommand;
        private readonly ILogger logger;

        public AddCommand(
            ProjectsService projectsService,
            SearchCommand searchCommand,
            ILogger<AddCommand> logger)
            : base("add", "Adds an add-on to the project")
        {
            this.projectsService = projectsService;
            this.logger = logger;
            // The analyzer is built here rather than injected, and it shares this command's
            // projects service and logger.
            this.analyzer = new DependenciesAnalyzer(new SolutionProjectsProvider(), new XmlDependenciesScanner(), this.projectsService, this.logger);

            this.searchCommand = searchCommand;

            this.AddOptions();
            // The naming-convention binder matches handler parameters to the argument and options
            // by name, so renaming a parameter of HandleAsync changes what it receives.
            this.Handler = CommandHandler.Create<string, string, string>(this.HandleAsync);
        }

        private void AddOptions()
        {
            var addOnArgument = new Argument<string>("add-on")
            {
                Description = "add-on to be added",
            };
            this.AddArgument(addOnArgument);

            var versionOption = new Option<string>(new[] { "--nuget-version", "-nv" }, default)
            {
                Description = "add-on version",
                IsRequired = true,
            };
            this.AddOption(versionOption);
        }

        internal async Task HandleAsync(string project, string addOn, string nugetVersion)
        {
            // The project is loaded into the analyzer before AnalyzeAsync runs on it below.
            await this.analyzer.LoadProjectAsync(project);
            var addOnsListed = await this.searchCommand.InternalHandleAsync();
            // Both values use ordinal string equality, so a request for version "1.0" does not
            // match a listed "1.0.0", and a name differing only in case is not found.
            var matchingAddOn = addOnsListed.FirstOrDefault(p => p.Name == addOn && p.Version == nugetVersion);

            if (matchingAddOn is null)
            {
                throw new InvalidOperationException($"Add-on {addOn} with version {nugetVersion} not found");
            }

            UpdateIntent updateIntent = new AddOrUpdateEvergineAddOnIntent(matchingAddOn);
            AnalysisResult results = await this.analyzer.AnalyzeAsync(updateIntent);

            var resolver = new SuggestionsResolver(this.projectsService, new CsprojService(), this.logger);
            await resolver.ResolveAsync(project, results.Suggestions);

            // These suggestions are only reported here; the resolver call above has already run.
            var shouldBeManuallyResolved = results.GetNuGetSuggestionsThatShouldBeResolvedManually();

            if (shouldBeManuallyResolved.Any())
            {
                // Aggregate without a seed throws on an empty sequence, which the Any check above
                // prevents; ids "A" and "B" become "A", a newline, then "B".
                var packageIds = shouldBeManuallyResolved.Select(suggestion => suggestion.Package.Id).Aggregate((a, b) => a + Environment.NewLine + b);
                this.WriteWarning("You should add manually following NuGet packages:");
                this.WriteWarning(packageIds);
            }
        }
    }
}
