/*
 * Implements 'updates analyze', which analyzes adding or updating one add-on. The handler stores
 * the add-on name and version in fields and then runs the base analysis, which calls
 * GetIntentAsync. That method looks up the pair among the add-ons returned by the add-ons search
 * command and builds the intent from the match. Because those fields carry state between the
 * calls, GetIntentAsync relies on HandleAsync having set them first.
 */
using Evergine.Project.Cli.AddOns;
using Evergine.Project.Updates.Intents;
using Microsoft.Extensions.Logging;
using System;
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Project.Cli.Updates
{
    internal class AnalyzeCommand : BaseAnalysisCommand
    {
        private readonly SearchCommand searchCommand;
        private string addOn;
        private string addOnVersion;

        public AnalyzeCommand(
            ProjectsService projectsService,
            SearchCommand searchCommand,
            ILogger<AnalyzeCommand> logger)
            : base(projectsService, logger, "analyze", "Analyzes changes over a project")
        {
            this.searchCommand = searchCommand;
            this.Handler = CommandHandler.Create<string, string, string, string>(this.HandleAsync);
        }

        /// <summary>
        /// Declares the add-on options and then calls the base so that --output is added too; the
        /// base constructor invokes this override.
        /// </summary>
        protected override void AddOptions()
        {
            this.AddOption(new Option<string>(new[] { "--add-on", "-a" })
            {
                Description = "add-on name",
                IsRequired = true,
            });

            this.AddOption(new Option<string>(new[] { "--add-on-version", "-av" })
            {
                Description = "add-on version",
                IsRequired = true,
            });

            base.AddOptions();
        }

        protected override async Task<UpdateIntent> GetIntentAsync(string project)
        {
            var availableAddOns = await this.searchCommand.InternalHandleAsync();
            // Name and version must both match exactly, using case-sensitive ordinal comparison;
            // for example add-on 'Physics' at '1.0' does not match 'physics'.
            var match = availableAddOns.FirstOrDefault(p => p.Name == this.addOn && p.Version == this.addOnVersion);
            if (match == null)
            {
                throw new InvalidOperationException($"Add-on {this.addOn} with version {this.addOnVersion} not found");
            }

            return new AddOrUpdateEvergineAddOnIntent(match);
        }

        private Task HandleAsync(string project, string addOn, string addOnVersion, string output)
        {
            this.addOn = addOn;
            this.addOnVersion = addOnVersion;
            return this.AnalyzeAndWriteToOutputAsync(project, output);
        }
    }
}
