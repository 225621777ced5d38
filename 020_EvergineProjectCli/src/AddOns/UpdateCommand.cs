/*
 * Implements the add-on "update" subcommand, which changes an add-on's version by forwarding its
 * arguments to the add command's handler. Matching, analysis, resolution and warnings therefore
 * behave exactly as they do for "add". Its argument and options repeat those of "add" so that the
 * binder supplies the same values.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;

namespace Evergine.Project.Cli.AddOns
{
    internal class UpdateCommand : Command
    {
        private readonly AddCommand addCommand;

        public UpdateCommand(AddCommand addCommand)
            : base("update", "Use this command to change version for an installed add-on")
        {
            this.addCommand = addCommand;

            this.AddOptions();
            this.Handler = CommandHandler.Create<string, string, string>(this.HandleAsync);
        }

        private void AddOptions()
        {
            var addOnArgument = new Argument<string>("add-on")
            {
                Description = "add-on to be updated",
            };
            this.AddArgument(addOnArgument);

            // Because the option is required, the parser rejects the command before the handler
            // runs if no version is given.
            var versionOption = new Option<string>(new[] { "--nuget-version", "-nv" }, default)
            {
                Description = "add-on version",
                IsRequired = true,
            };
            this.AddOption(versionOption);
        }

        private Task HandleAsync(string project, string addOn, string nugetVersion)
        {
            // The add-on name and version pass through unchanged, so the add handler's exact name
            // and version match applies here too.
            return this.addCommand.HandleAsync(project, addOn, nugetVersion);
        }
    }
}
