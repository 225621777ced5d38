namespace Evergine.Editor.Launcher.Commands
{
    using System;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Evergine.Editor.Launcher.Models;
    using Evergine.Editor.Launcher.Services;
    using Evergine.Editor.Launcher.ViewModels;

    /// <summary>
    /// Downloads a sample (the parameter) in the sample download dialog, which opens it when done.
    /// Resources that are not samples are ignored.
    /// </summary>
    public class DownloadSampleCommand : ICommand
    {
        private readonly IAppService app;

        public DownloadSampleCommand(IAppService app)
        {
            this.app = app;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        public async void Execute(object parameter)
        {
            await this.ExecuteAsync(parameter as LauncherResource);
        }

        public Task ExecuteAsync(LauncherResource resource)
        {
            if (resource is not Sample sample)
            {
                return Task.CompletedTask;
            }

            return this.app.NavigateToAsync<SampleDownloadDialogViewModel>(parameter: sample);
        }
    }
}
