/*
 * Implements the profile "search" subcommand, which lists the templates that can serve as project
 * profiles for the installed version. The handler looks up the installed project version and reads
 * the templates in that version's templates folder. It keeps each template that is enabled and
 * that the converter service confirms exists in the same folder. With --short it prints only the
 * template names; otherwise it prints the full template objects.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;

namespace Evergine.Project.Cli.Profiles
{
    internal class SearchCommand : Command
    {
        private readonly ProjectsService projectsService;
        private readonly ConverterService converterService;
        private readonly TemplatesService templatesService;

        public SearchCommand(
            ProjectsService projectsService,
            ConverterService converterService,
            TemplatesService templatesService)
            : base("search", "Searchs project profiles that are available")
        {
            this.projectsService = projectsService;
            this.converterService = converterService;
            this.templatesService = templatesService;

            this.AddOptions();
            this.Handler = CommandHandler.Create<string, bool>(this.HandleAsync);
        }

        private void AddOptions()
        {
            var shortOption = new Option<bool>(new[] { "--short", "-s" }, "Displays short text for profiles");
            // With the flag absent the value is false, so full template objects are printed by
            // default.
            shortOption.SetDefaultValue(false);
            this.AddOption(shortOption);
        }

        private async Task HandleAsync(string project, bool @short)
        {
            var (projectVersion, _) = await this.projectsService.GetProjectVersionInstalled(project);
            // Where is lazy, so the filter runs when the output enumerates it. For example, with
            // three templates of which one is disabled and one is missing from the folder, one
            // template is shown.
            var profiles = this.templatesService.GetTemplates(projectVersion.GetTemplatesFolder())
                .Where(template => template.IsEnabled && this.converterService.ExistsTemplate(template, projectVersion.GetTemplatesFolder()));

            if (@short)
            {
                this.WriteToOutput(profiles.Select(template => template.Name));
            }
            else
            {
                this.WriteToOutput(profiles);
            }
        }
    }
}
