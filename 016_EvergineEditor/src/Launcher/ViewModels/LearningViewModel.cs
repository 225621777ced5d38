/*
 * Loads the learning resources from the launcher resources service when the view is initialized
 * and exposes them as bindable Items. It also offers a command that opens a chosen resource's Uri
 * through the app service.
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
    public class LearningViewModel : BindableBase, INavigationViewModel
    {
        private readonly LauncherResourcesService launcherResources;
        private readonly IAppService app;
        private readonly ILogger logger;
        private IEnumerable<Learning> items;

        public IEnumerable<Learning> Items
        {
            get => this.items;
            set => this.SetProperty(ref this.items, value);
        }

        public ICommand GoToResource { get; }

        public LearningViewModel(
            LauncherResourcesService launcherResources,
            IAppService app,
            ILogger<LearningViewModel> logger)
        {
            this.launcherResources = launcherResources;
            this.app = app;
            this.logger = logger;
            // The command receives the resource as its parameter and hands it straight to
            // OpenResource.
            this.GoToResource = new RelayCommand<LauncherResource>(this.OpenResource);
        }

        private void OpenResource(LauncherResource resource)
        {
            this.app.OpenUri(resource.Uri);
        }

        public async Task InitializeAsync(object parameter = null)
        {
            // A failed load is logged and swallowed, so the exception never reaches the caller.
            // Items keeps whatever value it held before, which is null on a first failed call.
            try
            {
                this.Items = await this.launcherResources.GetLearningResourcesAsync();
            }
            catch (System.Exception ex)
            {
                this.logger.LogError(ex, "Error loading samples list");
            }
        }
    }
}
