/*
 * Builds the versions page by loading the source filter choices and the available versions through
 * the two services. Each version is wrapped in a VersionViewModel that shares this page's install
 * command and app service. InitializeAsync has to run first, so the sources settings are ready
 * before the first load. After that, any change of installed versions or of sources reloads both
 * lists. The list's selection comes in through SelectedVersions, which drives the count text and
 * whether installing the selection is enabled, and Dispose detaches the handlers the constructor
 * attached.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Editor.Launcher.Commands;
using Evergine.Editor.Launcher.Properties;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Evergine.Project;
using Microsoft.Extensions.Logging;

namespace Evergine.Editor.Launcher.ViewModels
{
    /// <summary>
    /// Versions page: every available engine version, the sources to filter them by, the sources
    /// settings, and installing the selected versions one after another.
    /// </summary>
    public class VersionsViewModel : BindableBase, INavigationViewModel, IDisposable
    {
        private readonly EvergineVersionService versionService;
        private readonly EvergineSourcesService sourcesService;
        private readonly InstallVersionCommand installVersionCommand;
        private readonly IAppService app;
        private readonly ILogger logger;
        private List<VersionViewModel> versions;
        private List<object> filterSources;
        private IList selectedVersions;

        public VersionsViewModel(
            EvergineVersionService versionService,
            EvergineSourcesService sourcesService,
            InstallVersionCommand installVersionCommand,
            SourcesViewModel sources,
            IAppService app,
            ILogger<VersionsViewModel> logger)
        {
            this.versionService = versionService;
            this.sourcesService = sourcesService;
            this.installVersionCommand = installVersionCommand;
            this.Sources = sources;
            this.app = app;
            this.logger = logger;
            // Enabled only while at least one row is selected; the SelectedVersions setter asks
            // for this check again on every selection change.
            this.InstallSelectedCommand = new RelayCommand(this.InstallSelected, () => this.SelectedCount > 0);

            // Both events run the same full reload, so an install, an uninstall or a sources edit
            // rebuilds Versions and FilterSources alike.
            this.versionService.InstalledVersionsChanged += this.OnVersionsChanged;
            this.sourcesService.SourcesChanged += this.OnVersionsChanged;
        }

        public List<VersionViewModel> Versions
        {
            get => this.versions;
            set => this.SetProperty(ref this.versions, value);
        }

        /// <summary>
        /// Gets or sets the source filter choices: a DummySource meaning all sources, then each source.
        /// </summary>
        public List<object> FilterSources
        {
            get => this.filterSources;
            set => this.SetProperty(ref this.filterSources, value);
        }

        public IList SelectedVersions
        {
            get => this.selectedVersions;
            set
            {
                // A copy, so that the list's next selection (the same live collection) is a new
                // value for the binding again.
                this.selectedVersions = value?.Cast<object>().ToList();
                this.OnPropertyChanged();
                // SelectedCount and InstallSelectedText are computed from selectedVersions and
                // have no setters of their own, so their changes are announced here; a null
                // selection counts as 0.
                this.OnPropertyChanged(nameof(this.SelectedCount));
                this.OnPropertyChanged(nameof(this.InstallSelectedText));
                this.InstallSelectedCommand.OnCanExecuteChanged();
            }
        }

        public int SelectedCount => this.selectedVersions?.Count ?? 0;

        /// <summary>
        /// Example: with three rows selected, the resource format is filled with 3; rows already
        /// installed still count here, although InstallSelected skips them.
        /// </summary>
        public string InstallSelectedText => string.Format(Resources.VersionsMultipleInstallCount, this.SelectedCount);

        public SourcesViewModel Sources { get; }

        public RelayCommand InstallSelectedCommand { get; }

        public async Task InitializeAsync(object parameter = null)
        {
            // Sources come first, then the lists are loaded.
            await this.Sources.InitializeAsync();
            await this.LoadAsync();
        }

        public void Dispose()
        {
            this.versionService.InstalledVersionsChanged -= this.OnVersionsChanged;
            this.sourcesService.SourcesChanged -= this.OnVersionsChanged;
        }

        /// <summary>
        /// A failed load is logged, and the lists keep their previous values.
        /// </summary>
        private async Task LoadAsync()
        {
            try
            {
                var sources = await this.sourcesService.GetSourcesAsync();
                // The all-sources entry goes first, ahead of the sources in the order the service
                // returns them.
                this.FilterSources = new object[] { new DummySource() }.Concat(sources).ToList();

                var available = await this.versionService.GetAvailableVersions();
                // Every load makes new row view models, so a reload replaces all rows, and the
                // assignment raises a single change for the whole list.
                this.Versions = available.Select(x => new VersionViewModel(x, this.installVersionCommand, this.app)).ToList();
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error loading versions list");
            }
        }

        /// <summary>
        /// async void because it is an event handler; LoadAsync catches and logs its own errors.
        /// </summary>
        private async void OnVersionsChanged(object sender, EventArgs e)
        {
            await this.LoadAsync();
        }

        private async void InstallSelected()
        {
            // The selection is copied first, so it can change while installs run. Rows already
            // installed are dropped, and a null selection installs nothing. Example: with A
            // installed and B not installed selected, only B is installed.
            var toInstall = this.selectedVersions?.OfType<VersionViewModel>().Where(x => !x.Installed).ToList() ?? new List<VersionViewModel>();
            foreach (var version in toInstall)
            {
                // Each install is awaited before the next one starts, so the versions install one
                // at a time, in selection order.
                await this.installVersionCommand.ExecuteAsync(version.Model);
            }
        }

        /// <summary>
        /// The "all sources" entry of the source filter.
        /// </summary>
        public class DummySource
        {
            /// <summary>
            /// The localized label shown for the all-sources entry.
            /// </summary>
            public string Name => Resources.VersionsRepositoryFilter;
        }
    }
}
