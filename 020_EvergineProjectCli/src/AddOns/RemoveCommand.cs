/*
 * Implements the "remove" subcommand, which deletes an installed add-on from the project model and
 * saves the model back. Core add-ons are rejected first, and then the add-on is looked up by Id.
 * Both failures throw before the save, so the project file is left as it was.
 */
using System.CommandLine;
using System.CommandLine.NamingConventionBinder;

namespace Evergine.Project.Cli.AddOns
{
    internal class RemoveCommand : Command
    {
        private readonly CheckConstraints constraints;

        public RemoveCommand(EvergineAddOnsService addOnsService)
            : base("remove", "Removes an add-on from the project")
        {
            // The constraint checker is built from the injected add-on service rather than
            // injected itself.
            this.constraints = new CheckConstraints(addOnsService);

            this.AddOptions();
            this.Handler = CommandHandler.Create<string, string>(this.HandleAsync);
        }

        private void AddOptions()
        {
            var addOnArgument = new Argument<string>("add-on")
            {
                Description = "add-on to be removed",
            };
            this.AddArgument(addOnArgument);
        }

        private void HandleAsync(string project, string addOn)
        {
            this.constraints.CheckCoreAddOn(addOn);

            var projectModel = AssetsHelper.GetProjectModel(project);
            // The Id comparison is exact and case-sensitive; if several entries share the Id, only
            // the first one is removed.
            var dependencyToRemove = projectModel.Packages.FirstOrDefault(installed => installed.Id == addOn);

            if (dependencyToRemove is null)
            {
                throw new InvalidOperationException("Add-on " + addOn + " is not installed in this project");
            }

            _ = projectModel.Packages.Remove(dependencyToRemove);
            // Remove only changes the in-memory model, so the save is what persists the removal.
            AssetsHelper.SaveProjectModel(projectModel, project);
        }
    }
}
