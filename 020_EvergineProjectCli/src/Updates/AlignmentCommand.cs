/*
 * Implements 'updates align', which runs the shared dependency analysis with an engine version
 * alignment intent and writes the result to the console or to the --output file.
 */
using Evergine.Project.Updates.Intents;
using Microsoft.Extensions.Logging;
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using System.Threading.Tasks;

namespace Evergine.Project.Cli.Updates
{
    internal class AlignmentCommand : BaseAnalysisCommand
    {
        public AlignmentCommand(
            ProjectsService projectsService,
            ILogger<AlignmentCommand> logger)
            : base(projectsService, logger, "align", "Analyzes project version alignment")
        {
            this.Handler = CommandHandler.Create<string, string>(this.HandleAsync);
        }

        protected override System.Threading.Tasks.Task<UpdateIntent> GetIntentAsync(string project)
        {
            // The intent needs nothing from the project, so an already completed task is returned.
            return Task.FromResult<UpdateIntent>(new EngineVersionAlignmentIntent());
        }

        private Task HandleAsync(
            string project,
            string output)
        {
            return this.AnalyzeAndWriteToOutputAsync(project, output);
        }
    }
}
