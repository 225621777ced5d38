/*
 * Defines a "remove" verb that takes a profile name and has the converter service remove that
 * profile from the given project.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;
using System.IO;

namespace Evergine.Project.Cli.Profiles
{
    class RemoveCommand : Command
    {
        private readonly ConverterService converterService;

        public RemoveCommand(
            ConverterService converterService)
            : base("remove", "Removes a profile from the project")
        {
            this.converterService = converterService;

            this.AddOptions();

            // The naming-convention binder matches handler parameters to options and arguments by
            // name, so project and profile must keep these names.
            this.Handler = CommandHandler.Create<string, string>(this.Handle);
        }

        private void AddOptions()
        {
            this.AddArgument(new Argument<string>("profile")
            {
                Description = "profile to be removed"
            });
        }

        private void Handle(string project, string profile)
        {
            // For a project path of Work/Game.proj, the service receives Work, Game and the
            // profile name.
            this.converterService.RemoveProfile(
                Path.GetDirectoryName(project),
                Path.GetFileNameWithoutExtension(project),
                profile);
        }
    }
}
