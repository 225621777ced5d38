/*
 * Confirmation dialog for an update's suggested package and add-on changes. InitializeAsync takes
 * a ConfirmationData, and the displayed properties read from it. Apply resolves the suggestions
 * through ProjectsService, while Cancel declines them. Either path records the outcome in
 * ExplicitConfirmationValue and then requests the dialog to close. The isApplying flag disables
 * both commands while the changes are being applied.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Editor.Launcher.Properties;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Evergine.Project;
using Evergine.Project.Updates.Suggestions;
using Microsoft.Extensions.Logging;

namespace Evergine.Editor.Launcher.ViewModels
{
    /// <summary>
    /// Shows the package and add-on changes an update needs and applies them when the user
    /// confirms. The answer is written back into the ConfirmationData it was given.
    /// </summary>
    public class UserConfirmationForSuggestionsDialogViewModel : BaseDialogViewModel
    {
        private readonly ProjectsService projectsService;
        private readonly IAppService app;
        private readonly ILogger logger;
        private ConfirmationData data;
        private bool isApplying;

        public UserConfirmationForSuggestionsDialogViewModel(ProjectsService projectsService, IAppService app, ILogger<UserConfirmationForSuggestionsDialogViewModel> logger)
        {
            this.projectsService = projectsService;
            this.app = app;
            this.logger = logger;
            this.AllowsClosing = true;
            // Apply needs loaded data and no apply in progress; Cancel only needs no apply in
            // progress, so it stays usable even without data.
            this.ApplyCommand = new RelayCommand(this.Apply, () => !this.isApplying && this.data != null);
            this.CancelCommand = new RelayCommand(this.Cancel, () => !this.isApplying);
        }

        public string Title => Resources.AddOns_Update_Confirmation_Title;

        public string Description => this.data?.Description;

        /// <summary>
        /// A null data or Summary gives an empty sequence, so bindings never get null.
        /// </summary>
        public IEnumerable<NuGetPackageSuggestion> NuGets => this.data?.Summary?.NuGets ?? Enumerable.Empty<NuGetPackageSuggestion>();

        public IEnumerable<EvergineAddOnSuggestion> AddOns => this.data?.Summary?.AddOns ?? Enumerable.Empty<EvergineAddOnSuggestion>();

        /// <summary>
        /// True when either list has at least one suggestion.
        /// </summary>
        public bool HasResults => this.NuGets.Any() || this.AddOns.Any();

        public RelayCommand ApplyCommand { get; }

        public RelayCommand CancelCommand { get; }

        public override Task InitializeAsync(object parameter = null)
        {
            // A parameter that is not ConfirmationData gives null data. Then Description is null,
            // both lists are empty, HasResults is false and Apply is disabled.
            this.data = parameter as ConfirmationData;
            // The displayed properties are computed from data, so each one is raised by hand after
            // data changes.
            this.OnPropertyChanged(nameof(this.Description));
            this.OnPropertyChanged(nameof(this.NuGets));
            this.OnPropertyChanged(nameof(this.AddOns));
            this.OnPropertyChanged(nameof(this.HasResults));
            this.ApplyCommand.OnCanExecuteChanged();
            return Task.CompletedTask;
        }

        private async void Apply()
        {
            // Both commands are disabled before the first await, so a second click cannot start
            // another apply or cancel it midway.
            this.isApplying = true;
            this.ApplyCommand.OnCanExecuteChanged();
            this.CancelCommand.OnCanExecuteChanged();
            try
            {
                await this.projectsService.ResolveSuggestionsAsync(this.data.WeProj, this.data.Summary);
                // Set to true only after ResolveSuggestionsAsync has completed without an
                // exception.
                this.data.ExplicitConfirmationValue = true;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"Error applying the suggestions to '{this.data.WeProj}'");
                // On failure the answer becomes false, the error is logged and shown, and the
                // dialog still closes.
                this.data.ExplicitConfirmationValue = false;
                this.app.ShowDialog(Resources.GenericHttpError, ex.Message);
            }
            finally
            {
                this.isApplying = false;
            }

            // Reached both after success and after failure, once isApplying has been reset in
            // finally.
            this.RequestClose();
        }

        private void Cancel()
        {
            // Cancel is enabled without data, so the answer is written only when there is data to
            // hold it.
            if (this.data != null)
            {
                this.data.ExplicitConfirmationValue = false;
            }

            this.RequestClose();
        }

        /// <summary>
        /// What to confirm, and the answer: true once the changes were applied, false when
        /// cancelled or failed, null when the dialog was closed without an answer.
        /// </summary>
        public class ConfirmationData
        {
            public string Description { get; set; }

            public string WeProj { get; set; }

            public SuggestionsSummary Summary { get; set; }

            /// <summary>
            /// Stays null until Apply or Cancel sets it.
            /// </summary>
            public bool? ExplicitConfirmationValue { get; set; }
        }
    }
}
