/*
 * Implements 'profiles list', which prints the project's profiles from the converter service as
 * JSON; with --short it prints only their names, as a JSON array of strings.
 */
using Evergine.Project.Models;
using System.Collections.Generic;
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using System.Linq;

namespace Evergine.Project.Cli.Profiles
{
    internal class ListCommand : Command
    {
        private readonly ConverterService converterService;

        public ListCommand(ConverterService converterService)
            : base("list", "Lists project profiles")
        {
            this.converterService = converterService;
            this.AddOptions();
            // The binder maps the --short option to the @short parameter by name, and maps project
            // to the root command's argument.
            this.Handler = CommandHandler.Create<string, bool>(this.Handle);
        }

        private void AddOptions()
        {
            var shortOption = new Option<bool>(new[] { "--short", "-s" }, "Displays short text for profiles");
            shortOption.SetDefaultValue(false);
            this.AddOption(shortOption);
        }

        private void Handle(string project, bool @short)
        {
            List<ProjectProfile> profiles = this.converterService.ListProjectProfiles(project);

            if (@short)
            {
                // Select is lazy, but the JSON serializer enumerates it, so the names come out in
                // profile order.
                this.WriteToOutput(profiles.Select(profile => profile.Name));
            }
            else
            {
                this.WriteToOutput(profiles);
            }
        }
    }
}
