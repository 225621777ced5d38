/*
 * Drives the version sources settings page. Items holds the list loaded from
 * EvergineSourcesService. After every add or remove the list is loaded again from the service
 * rather than edited in place. Command availability follows the state: adding needs text in
 * NewSourceUri, and removing needs a source that is not permanent.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Evergine.Editor.Launcher.Properties;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Evergine.Project;
using Evergine.Project.Models;
using Microsoft.Extensions.Logging;

namespace Evergine.Editor.Launcher.ViewModels
{
    /// <summary>
    /// Sources settings: lists the version sources, adds one from a URI or folder, removes the
    /// ones that are not permanent and copies a source's URI.
    /// </summary>
    public class SourcesViewModel : BindableBase, INavigationViewModel
    {
        private readonly EvergineSourcesService sourcesService;
        private readonly IAppService app;
        private readonly ILogger logger;
        private IEnumerable<EvergineSource> items;
        private string newSourceUri;

        public SourcesViewModel(EvergineSourcesService sourcesService, IAppService app, ILogger<SourcesViewModel> logger)
        {
            this.sourcesService = sourcesService;
            this.app = app;
            this.logger = logger;
            // Add is enabled only when NewSourceUri has non-whitespace text; the NewSourceUri
            // setter re-raises this check on each change.
            this.AddSourceCommand = new RelayCommand(this.AddSource, () => !string.IsNullOrWhiteSpace(this.NewSourceUri));
            // A null source gives null == false, which is false, so removal is disabled both for
            // no selection and for permanent sources.
            this.RemoveSourceCommand = new RelayCommand<EvergineSource>(this.RemoveSource, source => source?.IsPermanent == false);
            // Copy has no can-execute check and puts the source's Uri on the clipboard as text.
            this.CopySourceCommand = new RelayCommand<EvergineSource>(source => this.app.SetFileInClipboard(source.Uri));
        }

        public IEnumerable<EvergineSource> Items
        {
            get => this.items;
            set => this.SetProperty(ref this.items, value);
        }

        public string NewSourceUri
        {
            get => this.newSourceUri;
            set
            {
                if (this.SetProperty(ref this.newSourceUri, value))
                {
                    // Only raised when SetProperty reports an actual change, so setting the same
                    // text again does not re-evaluate the Add command.
                    this.AddSourceCommand.OnCanExecuteChanged();
                }
            }
        }

        public RelayCommand AddSourceCommand { get; }

        public RelayCommand<EvergineSource> RemoveSourceCommand { get; }

        public RelayCommand<EvergineSource> CopySourceCommand { get; }

        public async Task InitializeAsync(object parameter = null)
        {
            try
            {
                // If loading fails, the error is logged and Items keeps its previous list.
                this.Items = await this.sourcesService.GetSourcesAsync();
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Error loading sources list");
            }
        }

        /// <summary>
        /// A source that can not be reached is not saved, and the user is told why.
        /// </summary>
        private async void AddSource()
        {
            try
            {
                // The URI is trimmed before it is added, so "  C:\feed " is stored as "C:\feed".
                await this.sourcesService.AddSource(this.NewSourceUri.Trim());
                // The input is cleared only on success, so after a failure the user still has the
                // text to correct it.
                this.NewSourceUri = string.Empty;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"Error adding source '{this.NewSourceUri}'");
                this.app.ShowDialog(Resources.GenericHttpError, ex.Message);
            }

            // The list is reloaded whether the add succeeded or failed.
            await this.InitializeAsync();
        }

        private async void RemoveSource(EvergineSource source)
        {
            this.sourcesService.RemoveSource(source);
            // The list is reloaded from the service so that Items reflects the removal.
            await this.InitializeAsync();
        }
    }
}
