namespace Evergine.Editor.Launcher.Commands
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Evergine.Editor.Launcher.Services;
    using Evergine.Editor.Launcher.ViewModels;
    using Evergine.Project.Models;

    /// <summary>
    /// Installs an engine version (the parameter) in the install progress dialog; versions already
    /// installed are skipped.
    /// </summary>
    public class InstallVersionCommand : ICommand
    {
        private readonly IAppService app;

        public InstallVersionCommand(IAppService app)
        {
            this.app = app;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            await this.ExecuteAsync(parameter as EvergineVersion);
        }

        /// <summary>
        /// Completes when the dialog has closed, that is, after the install ended.
        /// </summary>
        public Task ExecuteAsync(EvergineVersion version)
        {
            if (version == null || version.Installed)
            {
                return Task.CompletedTask;
            }

            return this.app.NavigateToAsync<ProjectInstallViewModel>(parameter: version);
        }
    }
}
