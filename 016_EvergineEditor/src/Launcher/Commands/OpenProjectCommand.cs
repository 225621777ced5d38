/*
 * Opens a project chosen by the user: it shows the project picker and passes the picked path to
 * StartProjectCommand, which does all the checks and the start.
 */
namespace Evergine.Editor.Launcher.Commands
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Evergine.Editor.Launcher.Services;

    /// <summary>
    /// Lets the user pick a .weproj and starts it.
    /// </summary>
    public class OpenProjectCommand : ICommand
    {
        private readonly ProjectStartService projectStartService;
        private readonly StartProjectCommand startProjectCommand;

        public OpenProjectCommand(ProjectStartService projectStartService, StartProjectCommand startProjectCommand)
        {
            this.projectStartService = projectStartService;
            this.startProjectCommand = startProjectCommand;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            await this.ExecuteAsync();
        }

        public Task ExecuteAsync()
        {
            // No null check is needed here, because StartProjectCommand.ExecuteAsync returns
            // without doing anything when the path is null or empty.
            var projectPath = this.projectStartService.OpenProjectDialog();
            return this.startProjectCommand.ExecuteAsync(projectPath);
        }
    }
}
