/*
 * Drives the launcher's main window. It holds the page view model currently shown and swaps pages
 * on menu commands. It also tracks whether any engine version is installed and whether a newer one
 * is available. FindLastVersion re-checks this state on construction and again whenever the
 * version service or the sources service raises its change event. With nothing installed, it
 * starts installing the first available version in the background, and a failure there enables
 * RetryInstallCommand.
 */
using Evergine.Editor.Launcher.Commands;
using Evergine.Editor.Launcher.Models;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Evergine.Project;
using Evergine.Project.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Evergine.Editor.Launcher.ViewModels
{
    public class MainViewModel : BindableBase
    {
        private INavigationViewModel currentViewModel;
        private readonly IServiceProvider serviceProvider;
        private readonly UpdaterService updaterService;
        private readonly EvergineSourcesService sourcesService;
        private readonly EvergineVersionService versionService;
        private readonly ILogger<MainViewModel> logger;
        private EvergineVersion lastVersion;
        private bool canUpdate = false;
        private bool anyVersionInstalled = false;
        private bool errorInstalling = false;
        private EvergineRelease launcherUpdateVersion;

        /// <summary>
        /// Last Launcher version available to update
        /// </summary>
        public EvergineRelease LauncherUpdateVersion
        {
            get => this.launcherUpdateVersion;
            private set => this.SetProperty(ref this.launcherUpdateVersion, value);
        }

        /// <summary>
        /// Set from the first entry that GetAvailableVersions returns, and only on the path where
        /// some version is already installed.
        /// </summary>
        public EvergineVersion LastVersion
        {
            get => this.lastVersion;
            set => this.SetProperty(ref this.lastVersion, value);
        }

        /// <summary>
        /// True when that first available version is not installed yet; recomputed on each
        /// FindLastVersion run.
        /// </summary>
        public bool CanUpdate
        {
            get => this.canUpdate;
            set => this.SetProperty(ref this.canUpdate, value);
        }

        public bool AnyVersionInstalled
        {
            get => this.anyVersionInstalled;
            set => this.SetProperty(ref this.anyVersionInstalled, value);
        }

        public bool ErrorInstalling
        {
            get => this.errorInstalling;
            set
            {
                // CanRetryInstallCommand reads this flag, so the command is told to re-query only
                // when SetProperty reports that the value changed.
                if (this.SetProperty(ref this.errorInstalling, value))
                {
                    this.RetryInstallCommand.OnCanExecuteChanged();
                }
            }
        }

        public INavigationViewModel CurrentViewModel
        {
            get => this.currentViewModel;
            set => this.SetProperty(ref this.currentViewModel, value);
        }

        public RelayCommand RetryInstallCommand { get; }

        public ICommand InstallVersionCommand { get; }

        public RelayCommand InstallLauncherCommand { get; }

        public RelayCommand<string> MenuItemCommand { get; }

        public MainViewModel(
            IServiceProvider serviceProvider,
            UpdaterService updaterService,
            EvergineSourcesService sourcesService,
            EvergineVersionService versionService,
            InstallVersionCommand installVersionCommand,
            ILogger<MainViewModel> logger)
        {
            this.serviceProvider = serviceProvider;
            this.updaterService = updaterService;
            this.sourcesService = sourcesService;
            this.updaterService.LauncherUpdateAvailableVersionChanged += this.UpdaterService_LauncherUpdateAvailableVersionChanged;
            this.versionService = versionService;
            this.versionService.InstalledVersionsChanged += this.VersionService_InstalledVersionsChanged;
            this.sourcesService.SourcesChanged += this.VersionService_SourcesChanged;
            this.InstallVersionCommand = installVersionCommand;
            this.logger = logger;

            this.InstallLauncherCommand = new RelayCommand(this.InstallLauncherUpdate);
            this.MenuItemCommand = new RelayCommand<string>(this.MenuItemChanged);
            // RetryInstallCommand is created before FindLastVersion runs, because the install path
            // can set ErrorInstalling, whose setter calls OnCanExecuteChanged on this command.
            this.RetryInstallCommand = new RelayCommand(this.OnRetryInstallCommand, this.CanRetryInstallCommand);
            // Starts the version check without awaiting it, so the constructor goes on while the
            // available-version query is still running.
            this.FindLastVersion();

            // Opens the projects page as the default view; the returned task is not awaited.
            this.NavigateToAsync<ProjectsViewModel>();
        }

        /// <summary>
        /// Maps menu key strings to page view models; any other string, including null, leaves the
        /// current page as it is.
        /// </summary>
        private async void MenuItemChanged(string menuItem)
        {
            switch (menuItem)
            {
                case "projects":
                    await this.NavigateToAsync<ProjectsViewModel>();
                    break;
                case "versions":
                    await this.NavigateToAsync<VersionsViewModel>();
                    break;
                case "samples":
                    await this.NavigateToAsync<SamplesViewModel>();
                    break;
                case "learning":
                    await this.NavigateToAsync<LearningViewModel>();
                    break;
                case "support":
                    await this.NavigateToAsync<SupportViewModel>();
                    break;
            }
        }

        /// <summary>
        /// Shows either the given instance or, when none is passed, one resolved from the service
        /// provider for T. It then disposes the page it replaced and returns the new page's
        /// InitializeAsync task for the parameter. For example,
        /// NavigateToAsync&lt;VersionsViewModel&gt;() resolves VersionsViewModel from the container
        /// and calls InitializeAsync(null) on it.
        /// </summary>
        public Task NavigateToAsync<T>(T viewModel = null, object parameter = null)
            where T : class, INavigationViewModel
        {
            var vm = this.CurrentViewModel;

            if (viewModel == null)
            {
                this.CurrentViewModel = this.serviceProvider.GetService<T>();
            }
            else
            {
                this.CurrentViewModel = viewModel;
            }

            // The previous page is disposed only after CurrentViewModel already points to the new
            // one; ProjectsViewModel, for one, drops its service event subscriptions in Dispose.
            if (vm is IDisposable disposable)
            {
                disposable.Dispose();
            }

            return this.CurrentViewModel.InitializeAsync(parameter);
        }

        private void UpdaterService_LauncherUpdateAvailableVersionChanged(object sender, EventArgs e)
        {
            this.LauncherUpdateVersion = this.updaterService.LauncherUpdateAvailableVersion;
        }

        #region Versions
        private void VersionService_InstalledVersionsChanged(object sender, EventArgs e)
        {
            this.FindLastVersion();
        }

        private void VersionService_SourcesChanged(object sender, EventArgs e)
        {
            this.FindLastVersion();
        }

        /// <summary>
        /// With no version installed, it hands off to InstallFirstTime; otherwise it asks for the
        /// available versions and treats the first entry as the latest.
        /// </summary>
        private async void FindLastVersion()
        {
            this.AnyVersionInstalled = this.versionService.IsAnyVersionInstalled();

            if (!this.AnyVersionInstalled)
            {
                this.InstallFirstTime();
            }
            else
            {
                try
                {
                    var versions = await this.versionService.GetAvailableVersions();
                    // First throws on an empty list; that exception lands in the catch below and
                    // is only logged, leaving LastVersion and CanUpdate unchanged.
                    this.LastVersion = versions.First();
                    this.CanUpdate = !this.LastVersion.Installed;
                }
                catch (Exception ex)
                {
                    this.logger.LogError(ex, "Exception trying to find the latest available version.");
                }
            }
        }

        /// <summary>
        /// Clearing ErrorInstalling at the start disables RetryInstallCommand while an attempt
        /// runs, and any failure sets it back to true so the user can retry.
        /// </summary>
        private async void InstallFirstTime()
        {
            try
            {
                this.ErrorInstalling = false;
                var versions = await this.versionService.GetAvailableVersions();
                // A Progress with no handler is passed, so install progress from this path is not
                // shown anywhere.
                await versions.First().Install(new Progress<InstallReport>());
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Exception trying to install the latest version for the first time.");
                this.ErrorInstalling = true;
            }
        }

        private bool CanRetryInstallCommand()
        {
            return this.ErrorInstalling;
        }

        private void OnRetryInstallCommand()
        {
            this.InstallFirstTime();
        }
        #endregion

        private void InstallLauncherUpdate() => this.updaterService.InstallUpdate();
    }
}
