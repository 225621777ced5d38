using System;
using System.Windows.Input;
using Evergine.Editor.Launcher.Commands;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Evergine.Project.Models;
using NuGet.Versioning;

namespace Evergine.Editor.Launcher.ViewModels
{
    /// <summary>
    /// One engine version in the versions list. Version is parsed so that sorting is numeric,
    /// and Source and Installed are what the list groups and filters on.
    /// </summary>
    public class VersionViewModel : BindableBase
    {
        private readonly IAppService app;

        public VersionViewModel(EvergineVersion model, InstallVersionCommand installVersionCommand, IAppService app)
        {
            this.Model = model;
            this.app = app;
            this.Version = NuGetVersion.Parse(model.Version);
            this.InstallCommand = new RelayCommand(async () => await installVersionCommand.ExecuteAsync(this.Model));
            this.UninstallCommand = new RelayCommand(this.Uninstall);
        }

        public EvergineVersion Model { get; }

        public NuGetVersion Version { get; }

        public string Name => this.Model.Version;

        public EvergineSource Source => this.Model.Source;

        public bool Installed => this.Model.Installed;

        public ICommand InstallCommand { get; }

        public ICommand UninstallCommand { get; }

        /// <summary>
        /// Removing the version's folder raises the installed-versions change that reloads the list.
        /// </summary>
        private async void Uninstall()
        {
            try
            {
                await this.Model.Uninstall();
            }
            catch (Exception ex)
            {
                this.app.ShowDialog(Properties.Resources.GenericHttpError, ex.Message);
            }
        }
    }
}
