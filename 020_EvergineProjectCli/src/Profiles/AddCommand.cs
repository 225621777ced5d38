/*
 * Implements 'profiles add', which adds profiles from a named template to the project. It reads
 * the engine version installed for the project and lists the templates in that version's templates
 * folder. It then picks the first template whose name matches case-insensitively and that the
 * converter service reports as present, and passes it to the converter service together with the
 * project's folder and file name.
 */
using Evergine.Project.Models;
using System;
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Project.Cli.Profiles
{
    internal class AddCommand : Command
    {
        private readonly ProjectsService projectsService;
        private readonly TemplatesService templatesService;
        private readonly ConverterService converterService;

        public AddCommand(
            ProjectsService projectsService,
            TemplatesService templatesService,
            ConverterService converterService)
            : base("add", "Adds a profile to the project")
        {
            this.projectsService = projectsService;
            this.templatesService = templatesService;
            this.converterService = converterService;
            this.AddOptions();

            // The project parameter has no symbol on this command; the binder matches it by name
            // to the root command's project argument, and matches template and name to the
            // argument and option declared below.
            this.Handler = CommandHandler.Create<string, string, string>(this.HandleAsync);
        }

        private void AddOptions()
        {
            this.AddArgument(new Argument<string>("template")
            {
                Description = "template to be added",
            });

            this.AddOption(new Option<string>(new[] { "--name", "-n" })
            {
                Description = "profile name",
                IsRequired = true,
            });
        }

        private async Task HandleAsync(
            string project,
            string template,
            string name)
        {
            var (projectVersion, _) = await this.projectsService.GetProjectVersionInstalled(project);
            var templatesFolder = projectVersion.GetTemplatesFolder();
            var templates = this.templatesService.GetTemplates(templatesFolder);
            // Both conditions must hold, so a template whose name matches but which ExistsTemplate
            // rejects is passed over in favour of a later match.
            var selected = templates.FirstOrDefault(
                currentTemplate => currentTemplate.Name.Equals(template, StringComparison.InvariantCultureIgnoreCase) &&
                this.converterService.ExistsTemplate(currentTemplate, templatesFolder));

            // For a project path such as 'C:\Games\Demo.weproj', this passes the folder 'C:\Games'
            // and the name 'Demo'.
            this.converterService.AddProfilesFromTemplate(
                Path.GetDirectoryName(project),
                Path.GetFileNameWithoutExtension(project),
                projectVersion.Version,
                selected,
                name,
                projectVersion.GetTemplatesFolder());
        }
    }
}
