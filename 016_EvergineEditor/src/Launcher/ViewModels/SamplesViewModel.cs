/*
 * Backs the samples page. InitializeAsync loads the sample list from LauncherResourcesService into
 * Items, and the two commands either open a resource's Uri or hand the resource to
 * DownloadSampleCommand. Loading errors are only logged, so Items keeps its previous value, which
 * is null on a first failed load.
 */
using Evergine.Editor.Launcher.Commands;
using Evergine.Editor.Launcher.Models;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;

namespace Evergine.Editor.Launcher.ViewModels
{
    public class SamplesViewModel : BindableBase, INavigationViewModel
    {
        private readonly LauncherResourcesService launcherResources;
        private readonly IAppService app;
        private readonly DownloadSampleCommand downloadSampleCommand;
        private readonly ILogger logger;
        private IEnumerable<Sample> items;

        public IEnumerable<Sample> Items
        {
            get => this.items;
            set => this.SetProperty(ref this.items, value);
        }

        public ICommand GoToResource { get; }

        public ICommand DownloadResourceCommand { get; }

        public SamplesViewModel(
            LauncherResourcesService launcherResources,
            DownloadSampleCommand downloadSampleCommand,
            IAppService app,
            ILogger<SamplesViewModel> logger)
        {
            this.launcherResources = launcherResources;
            this.downloadSampleCommand = downloadSampleCommand;
            this.app = app;
            this.logger = logger;

            this.GoToResource = new RelayCommand<LauncherResource>(this.OpenResource);
            // RelayCommand takes an action here, so the async lambda awaits
            // DownloadSampleCommand.ExecuteAsync, which does the download work.
            this.DownloadResourceCommand = new RelayCommand<LauncherResource>(async resource => await this.DownloadResourceAsync(resource));
        }

        public async Task InitializeAsync(object parameter = null)
        {
            try
            {
                // Items is replaced in one assignment once the whole list has arrived.
                this.Items = await this.launcherResources.GetSampleResourcesAsync();
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error loading samples list");
            }
        }

        private void OpenResource(LauncherResource resource)
        {
            // Opens the resource's Uri through the app service; no download happens on this path.
            this.app.OpenUri(resource.Uri);
        }

        private Task DownloadResourceAsync(LauncherResource resource)
        {
            return this.downloadSampleCommand.ExecuteAsync(resource);
        }
    }
}
