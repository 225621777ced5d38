/*
 * Support page view model. InitializeAsync loads the support resources from
 * LauncherResourcesService into Items, which the page lists. GoToResource opens a chosen
 * resource's Uri with its default handler through IAppService.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Evergine.Editor.Launcher.Models;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Microsoft.Extensions.Logging;

namespace Evergine.Editor.Launcher.ViewModels
{
    /// <summary>
    /// Support page: lists the support links and opens the chosen one.
    /// </summary>
    public class SupportViewModel : BindableBase, INavigationViewModel
    {
        private readonly LauncherResourcesService launcherResources;
        private readonly IAppService app;
        private readonly ILogger logger;
        private IEnumerable<Support> items;

        public SupportViewModel(
            LauncherResourcesService launcherResources,
            IAppService app,
            ILogger<SupportViewModel> logger)
        {
            this.launcherResources = launcherResources;
            this.app = app;
            this.logger = logger;
            // The command takes the resource as its parameter and hands its Uri to
            // IAppService.OpenUri; it has no can-execute check.
            this.GoToResource = new RelayCommand<LauncherResource>(resource => this.app.OpenUri(resource.Uri));
        }

        public IEnumerable<Support> Items
        {
            get => this.items;
            // SetProperty raises the change notification, so the page updates when the loaded list
            // replaces the old one.
            set => this.SetProperty(ref this.items, value);
        }

        public ICommand GoToResource { get; }

        /// <summary>
        /// A failed load is logged, and Items keeps its previous value.
        /// </summary>
        public async Task InitializeAsync(object parameter = null)
        {
            try
            {
                // Each time the page is shown the list is loaded again and replaces Items.
                this.Items = await this.launcherResources.GetSupportResourcesAsync();
            }
            catch (System.Exception ex)
            {
                this.logger.LogError(ex, "Error loading support list");
            }
        }
    }
}
