/*
 * Drives the new-project dialog. InitializeAsync loads the installed versions, and choosing a
 * version loads its templates. Loading the templates rebuilds the platform list and re-filters,
 * which narrows the visible templates and the visible selection. The full selection lives in
 * currentSelectedTemplates, so choices hidden by a filter are kept. The indexer validates name,
 * location and templates, and CanCreate allows creation only when all three return an empty
 * string. OnCreate asks the converter service to build the project, starts it, and closes the
 * dialog once it runs. The instance stays subscribed to the version service's
 * InstalledVersionsChanged event until Dispose is called.
 */
using Evergine.Editor.Launcher.Commands;
using Evergine.Editor.Launcher.Properties;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Evergine.Project;
using Evergine.Project.Models;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Evergine.Editor.Launcher.ViewModels
{
    public class CreateProjectViewModel : BaseDialogViewModel, IDataErrorInfo, IDisposable
    {
        /// <summary>
        /// Key passed to the app service for both the folder picker and the last-used-directory
        /// lookup, so they share a remembered location.
        /// </summary>
        private static readonly Guid CreateProjectFolderSelector = new Guid("ad48c066-7000-4976-a547-3eb48ec05303");

        private readonly ConverterService converterService;
        private readonly TemplatesService templatesService;
        private readonly EvergineVersionService versionService;
        private readonly ProjectStartService projectStartService;
        private readonly StartProjectCommand startProjectCommand;
        /// <summary>
        /// Shared settings: changing AddGitIgnoreFile writes IncludeGitIgnore back into it.
        /// </summary>
        private LauncherConfiguration launcherConfig;
        private readonly IAppService app;
        private readonly ILogger<CreateProjectViewModel> logger;

        private bool isCreating;
        private bool isCancelled;

        private string projectName;
        private string projectLocation;
        private bool addGitIgnoreFile;
        /// <summary>
        /// Templates selected in the list as it is shown now, limited by the active filters.
        /// </summary>
        private IList<ProjectTemplate> selectedTemplates;
        /// <summary>
        /// Full selection across all filters; only this list is passed to project creation and
        /// checked by validation.
        /// </summary>
        private List<ProjectTemplate> currentSelectedTemplates;

        private List<EvergineVersion> versions;
        private EvergineVersion selectedPackageVersion;
        private List<ProjectTemplate> availableTemplates;

        private List<ProjectTemplate> filteredAvailableTemplates;
        private List<string> availablePlatformsFilter;
        private string selectedPlatformFilter;
        private string freeTextFilter;
        /// <summary>
        /// Set while FilterAvailableTemplates reassigns SelectedTemplates, so
        /// CompareAndUpdateCurrentSelectedTemplates does not treat that reassignment as a user
        /// change.
        /// </summary>
        private bool isFilteringInProgress = false;

        public bool IsCreating
        {
            get => this.isCreating;
            private set
            {
                // Creating, cancelling and picking a folder are all disabled while a project is
                // being created, so each command must re-query CanExecute.
                if (this.SetProperty(ref this.isCreating, value))
                {
                    this.CreateCommand.OnCanExecuteChanged();
                    this.CancelCommand.OnCanExecuteChanged();
                    this.SelectLocationCommand.OnCanExecuteChanged();
                }
            }
        }

        public bool IsCancelled
        {
            get => this.isCancelled;
            private set
            {
                if (this.SetProperty(ref this.isCancelled, value))
                {
                    this.CreateCommand.OnCanExecuteChanged();
                    this.CancelCommand.OnCanExecuteChanged();
                    this.SelectLocationCommand.OnCanExecuteChanged();
                }
            }
        }

        public string ProjectName
        {
            get => this.projectName;
            set
            {
                if (this.SetProperty(ref this.projectName, value))
                {
                    this.CreateCommand.OnCanExecuteChanged();
                }
            }
        }

        public string ProjectLocation
        {
            get => this.projectLocation;
            set
            {
                if (this.SetProperty(ref this.projectLocation, value))
                {
                    this.CreateCommand.OnCanExecuteChanged();
                }
            }
        }

        public List<EvergineVersion> Versions
        {
            get => this.versions;
            set
            {
                if (this.SetProperty(ref this.versions, value))
                {
                    // Keeps the current version if a version with the same string is still in the
                    // new list; otherwise falls back to the first entry, or null if the list is
                    // empty.
                    this.SelectedPackageVersion =
                        this.Versions.FirstOrDefault(x => x.Version == this.SelectedPackageVersion?.Version)
                        ?? this.Versions.FirstOrDefault();
                    this.CreateCommand.OnCanExecuteChanged();
                }
            }
        }

        public EvergineVersion SelectedPackageVersion
        {
            get => this.selectedPackageVersion;
            set
            {
                if (this.SetProperty(ref this.selectedPackageVersion, value))
                {
                    // AddGitIgnoreFile and CanAddGitIgnoreFile depend on the chosen version's
                    // templates folder. ProjectName is raised because its validation rule depends
                    // on the version.
                    this.OnPropertyChanged(nameof(this.AddGitIgnoreFile));
                    this.OnPropertyChanged(nameof(this.CanAddGitIgnoreFile));
                    this.OnPropertyChanged(nameof(this.ProjectName));

                    this.CreateCommand.OnCanExecuteChanged();
                    // Reloads the templates for the new version and resets the selection.
                    this.OnSelectedPackageVersion();
                }
            }
        }

        public List<ProjectTemplate> AvailableTemplates
        {
            get => this.availableTemplates;
            set
            {
                if (this.SetProperty(ref this.availableTemplates, value))
                {
                    this.CreateCommand.OnCanExecuteChanged();
                    // Rebuilds the platform list before filtering, because the old platform filter
                    // may not exist in the new templates.
                    this.UpdateAvailablePlatforms();
                    this.FilterAvailableTemplates();
                }
            }
        }

        public List<ProjectTemplate> FilteredAvailableTemplates
        {
            get => this.filteredAvailableTemplates;
            set => this.SetProperty(ref this.filteredAvailableTemplates, value);
        }

        public List<string> AvailablePlatformsFilter
        {
            get => this.availablePlatformsFilter;
            set => this.SetProperty(ref this.availablePlatformsFilter, value);
        }

        public string SelectedPlatformFilter
        {
            get => this.selectedPlatformFilter;
            set
            {
                if (this.SetProperty(ref this.selectedPlatformFilter, value))
                {
                    this.FilterAvailableTemplates();
                }
            }
        }

        public string FreeTextFilter
        {
            get => this.freeTextFilter;
            set
            {
                if (this.SetProperty(ref this.freeTextFilter, value))
                {
                    this.FilterAvailableTemplates();
                }
            }
        }

        public IList SelectedTemplates
        {
            get => (IList)this.selectedTemplates;
            set
            {
                // Any item that is not a ProjectTemplate is dropped, and the rest are copied into
                // a new list.
                if (this.SetProperty(ref this.selectedTemplates, value?.OfType<ProjectTemplate>().ToList()))
                {
                    // Merges this visible selection into the full selection before CanCreate is
                    // re-checked.
                    this.CompareAndUpdateCurrentSelectedTemplates();
                    this.CreateCommand.OnCanExecuteChanged();
                }
            }
        }

        public RelayCommand CreateCommand { get; }

        public RelayCommand CancelCommand { get; }

        public RelayCommand SelectLocationCommand { get; }

        public RelayCommand FilterCommand { get; }

        /// <summary>
        /// No object-level error; validation is per property through the indexer.
        /// </summary>
        public string Error { get => null; }

        /// <summary>
        /// IDataErrorInfo validation: an empty string means the property is valid, and anything
        /// else is the message to show.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                switch (columnName)
                {
                    case nameof(this.ProjectName):
                        {
                            // Versions that allow dots must match the dotted pattern, and older
                            // versions must match the plain pattern. Both rules also forbid blank
                            // names and invalid file-name characters.
                            if (!string.IsNullOrWhiteSpace(this.ProjectName) &&
                                (!SupportPointInProjectName() || ProjectNameValidationRegex.IsMatch(this.ProjectName)) &&
                                (SupportPointInProjectName() || ProjectNameValidationRegexPrePointSupport.IsMatch(this.ProjectName)) &&

                                this.ProjectName.IndexOfAny(Path.GetInvalidFileNameChars()) < 0)
                            {
                                return string.Empty;
                            }
                            else
                            {
                                return Resources.CreateProject_ValidationName;
                            }
                        }

                    case nameof(this.ProjectLocation):
                        {
                            // The location must be non-blank and contain no invalid path
                            // characters. Each segment after the first, split on
                            // Path.PathSeparator, must contain no invalid file-name characters.
                            if (!string.IsNullOrWhiteSpace(this.ProjectLocation) &&
                                this.ProjectLocation.IndexOfAny(Path.GetInvalidPathChars()) < 0 &&
                                !this.ProjectLocation
                                     .Split(Path.PathSeparator)
                                     .Skip(1)
                                     .Any(x => x.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0))
                            {
                                return string.Empty;
                            }
                            else
                            {
                                return Resources.CreateProject_ValidationLocation;
                            }
                        }

                    case nameof(this.SelectedTemplates):
                        {
                            // Valid when at least one template in the full selection is required.
                            // An empty selection fails, and a null list is treated as valid.
                            var isOk = this.currentSelectedTemplates?.Any(x => x.IsRequired) ?? true;
                            if (isOk)
                            {
                                return string.Empty;
                            }
                            else
                            {
                                return Resources.CreateProject_ValidationPlatforms;
                            }
                        }

                    default:
                        return string.Empty;
                }
            }
        }

        public bool AddGitIgnoreFile
        {
            // Returns false whenever the selected version lacks the git package, even if the
            // stored preference is true.
            get => this.CanAddGitIgnoreFile && this.addGitIgnoreFile;
            set
            {
                if (this.SetProperty(ref this.addGitIgnoreFile, value))
                {
                    this.launcherConfig.Settings.IncludeGitIgnore = this.addGitIgnoreFile;
                }
            }
        }

        /// <summary>
        /// True when the selected version's templates folder provides the GitFiles package.
        /// </summary>
        public bool CanAddGitIgnoreFile => this.converterService.ExistsProjectPackage(GitPackageName, this.SelectedPackageVersion?.GetTemplatesFolder());

        /// <summary>
        /// Dotted identifiers, each segment being a letter or underscore followed by at least one
        /// word character, with an optional leading @. For example "My.Game" passes, while "A" and
        /// "1Game" fail.
        /// </summary>
        private Regex ProjectNameValidationRegex { get; } = new Regex(@"^(@?[a-z_A-Z]\w+(?:\.@?[a-z_A-Z]\w+)*)$", RegexOptions.Compiled);

        /// <summary>
        /// Older rule with no dots: letters followed by word characters. For example "MyGame"
        /// passes, but "My.Game" and "_Game" fail.
        /// </summary>
        private Regex ProjectNameValidationRegexPrePointSupport { get; } = new Regex(@"^[a-zA-Z]+\w+$", RegexOptions.Compiled);

        private const string GitPackageName = "GitFiles";
        /// <summary>
        /// Sentinel entry at the top of the platform list that disables platform filtering.
        /// </summary>
        private const string AllPlatformsFilterValue = "All platforms";

        public override bool AllowsClosing { get; protected set; } = true;

        public CreateProjectViewModel(ConverterService converterService,
                                      TemplatesService templatesService,
                                      EvergineVersionService versionService,
                                      ProjectStartService projectStartService,
                                      StartProjectCommand startProjectCommand,
                                      IAppService app,
                                      ILogger<CreateProjectViewModel> logger,
                                      LauncherConfiguration launcherConfig)
        {
            this.converterService = converterService;
            this.templatesService = templatesService;
            this.versionService = versionService;
            this.projectStartService = projectStartService;
            this.launcherConfig = launcherConfig;
            this.versionService.InstalledVersionsChanged += this.VersionService_InstalledVersionsChanged;

            this.startProjectCommand = startProjectCommand;
            this.app = app;
            this.logger = logger;

            // The commands must exist before the properties below are set, because their setters
            // call OnCanExecuteChanged.
            this.CreateCommand = new RelayCommand(this.OnCreate, this.CanCreate);
            this.CancelCommand = new RelayCommand(this.OnCancel, this.CanCancel);
            this.SelectLocationCommand = new RelayCommand(this.OnSelectLocation, this.CanSelectLocation);
            this.FilterCommand = new RelayCommand(this.FilterAvailableTemplates);

            // Goes through the setter, which writes the value straight back into launcherConfig,
            // so launcherConfig must already be assigned.
            this.AddGitIgnoreFile = this.launcherConfig.Settings.IncludeGitIgnore;
            this.ProjectName = "MyEvergineProject";
            this.ProjectLocation = app.GetLastOrDefaultProjectDirectory(CreateProjectFolderSelector);
            this.currentSelectedTemplates = new List<ProjectTemplate>();
        }

        /// <summary>
        /// Uses the indexer as the validator: each of the three checks must yield an empty string.
        /// Creation is also blocked until both versions and templates have loaded.
        /// </summary>
        private bool CanCreate()
        {
            return !this.IsCreating && !this.IsCancelled &&
                this.Versions != null && this.AvailableTemplates != null &&
                this["ProjectName"].Length == 0 &&
                this["ProjectLocation"].Length == 0 &&
                this["SelectedTemplates"].Length == 0;
        }

        /// <summary>
        /// Async void command handler, so every failure is caught here and shown as a dialog rather
        /// than escaping. The finally block clears IsCreating even after the early return when the
        /// user declines to overwrite.
        /// </summary>
        private async void OnCreate()
        {
            this.IsCreating = true;
            try
            {
                var fullPath = Path.Combine(this.ProjectLocation, this.ProjectName);
                // An existing target folder is deleted recursively, but only after the user
                // confirms.
                if (Directory.Exists(fullPath))
                {
                    var msg = string.Format(Resources.CreateProject_TargeFolderExistsMessage, fullPath);
                    if (!this.app.ShowDialogYesNo(Resources.CreateProject_TargeFolderExistsTitle, msg))
                    {
                        return;
                    }

                    Directory.Delete(fullPath, true);
                }

                var versionName = this.SelectedPackageVersion.Version;
                var templatesPath = this.SelectedPackageVersion.GetTemplatesFolder();
                var extraPackages = this.AddGitIgnoreFile ? GitPackageName : null;
                var project = await this.converterService.CreateNewProject(
                        this.ProjectLocation,
                        this.ProjectName,
                        versionName,
                        this.currentSelectedTemplates,
                        templatesPath,
                        extraPackages);
                // The returned path is normalised to backslashes before being passed to the start
                // command and the running check.
                project = project?.Replace('/', '\\');

                await this.startProjectCommand.ExecuteAsync(project);
                var isRunning = await this.projectStartService.IsProjectRunning(project);
                // The dialog closes only if the project is confirmed running; otherwise it stays
                // open.
                if (isRunning)
                {
                    RequestClose();
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError($"Error creating project. {ex}");
                this.app.ShowDialog(Resources.CreateProject_CreateErrorTitle, Resources.CreateProject_CreateErrorMessage);
            }
            finally
            {
                this.IsCreating = false;
            }
        }

        private bool CanCancel()
        {
            return !this.IsCreating && !this.IsCancelled;
        }

        /// <summary>
        /// Cancelling navigates back to the projects view rather than raising CloseRequested.
        /// </summary>
        private void OnCancel()
        {
            this.app.NavigateToAsync<ProjectsViewModel>();
        }

        private void OnSelectLocation()
        {
            var location = this.app.SelectFolderDialog(CreateProjectFolderSelector);
            // A null result, such as when the user cancels the picker, keeps the current location.
            if (location != null)
            {
                this.ProjectLocation = location;
            }
        }

        private bool CanSelectLocation()
        {
            return !this.IsCreating && !this.IsCancelled;
        }

        public override async Task InitializeAsync(object parameter = null)
        {
            var versions = await this.versionService.GetAvailableVersions();
            // Only installed versions are offered. Assigning Versions runs the selection fallback
            // and reloads the templates.
            this.Versions = versions.Where(x => x.Installed).ToList();
        }

        /// <summary>
        /// Reloads the versions whenever the installed set changes. Because this is an async void
        /// handler, the raiser cannot observe a failure, so exceptions are logged here.
        /// </summary>
        private async void VersionService_InstalledVersionsChanged(object sender, EventArgs e)
        {
            try
            {
                await this.InitializeAsync();
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, "Exception reloading the available versions.");
            }
        }

        private bool SupportPointInProjectName()
        {
            // A version string that cannot be parsed, or a missing version, counts as not
            // supporting dots.
            if (NuGetVersion.TryParse(this.SelectedPackageVersion?.Version, out var currentVersion) &&
                currentVersion >= NuGetVersion.Parse("3.2.0.8196"))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Loads the templates for the chosen version and marks any whose files the converter
        /// service cannot find as disabled, so they stay listed but unusable.
        /// </summary>
        private List<ProjectTemplate> GetAvailableTemplates(EvergineVersion selectedPackageVersion)
        {
            try
            {
                var templates = this.templatesService.GetTemplates(this.SelectedPackageVersion.GetTemplatesFolder());
                foreach (var template in templates)
                {
                    if (!this.converterService.ExistsTemplate(template, selectedPackageVersion.GetTemplatesFolder()))
                    {
                        template.IsEnabled = false;
                    }
                }
                return templates;
            }
            catch
            {
                // If loading fails, the user is told, the dialog navigates back to the projects
                // view, and an empty list is returned so the caller can proceed.
                this.app.ShowDialog("Version templates", "The templates for the version " + selectedPackageVersion.Version + " can not be loaded.\n\nPlease, check you are using a compatible Evergine Launcher version.");
                this.OnCancel();
                return new List<ProjectTemplate>();
            }
        }

        private void OnSelectedPackageVersion()
        {
            if (this.SelectedPackageVersion != null)
            {
                this.AvailableTemplates = this.GetAvailableTemplates(this.SelectedPackageVersion);

                // The default selection is the first required template, or none if no template is
                // required.
                this.currentSelectedTemplates = this.AvailableTemplates.Where(x => x.IsRequired).Take(1).ToList();

                // Assigned after AvailableTemplates, whose setter filters using the old selection.
                // This assignment replaces it with the new default.
                this.SelectedTemplates = this.currentSelectedTemplates;
            }
            else
            {
                this.AvailableTemplates = null;
            }
        }

        /// <summary>
        /// Applies the platform filter, then the free-text filter, to all templates. The visible
        /// selection is then rebuilt as the filtered templates that are in the full selection,
        /// keeping the filtered order.
        /// </summary>
        private void FilterAvailableTemplates()
        {
            this.isFilteringInProgress = true;

            // Null templates are treated as empty, which leaves an empty filtered list.
            IEnumerable<ProjectTemplate> filteredTemplates = this.availableTemplates ?? new List<ProjectTemplate>();

            if (this.selectedPlatformFilter != null && this.selectedPlatformFilter != AllPlatformsFilterValue)
            {
                filteredTemplates = filteredTemplates.Where(template => this.TemplateContainsPlatform(template, this.selectedPlatformFilter));
            }

            if (!string.IsNullOrWhiteSpace(this.freeTextFilter))
            {
                // Blank or whitespace text applies no text filter.
                filteredTemplates = filteredTemplates.Where(template => this.CheckFreeTextFilter(template, this.freeTextFilter));
            }

            this.FilteredAvailableTemplates = filteredTemplates.ToList();
            this.SelectedTemplates = this.filteredAvailableTemplates.Where(template => this.currentSelectedTemplates.Contains(template)).ToList();

            this.isFilteringInProgress = false;
        }

        /// <summary>
        /// Case-insensitive match on name, then description, then any profile name, then any tag;
        /// the first hit returns true. Null fields are skipped.
        /// </summary>
        private bool CheckFreeTextFilter(ProjectTemplate template, string text)
        {
            if (template.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)
            {
                return true;
            }

            if (template.Description?.Contains(text, StringComparison.OrdinalIgnoreCase) == true)
            {
                return true;
            }

            if (template.Profiles?.Any(profile => profile.Name?.Contains(text, StringComparison.OrdinalIgnoreCase) == true) == true)
            {
                return true;
            }

            if (template.Tags?.Any(tag => tag.Contains(text, StringComparison.OrdinalIgnoreCase)) == true)
            {
                return true;
            }

            return false;
        }

        private void UpdateAvailablePlatforms()
        {
            // Clearing the filter first means the later assignment always counts as a change, so
            // filtering runs again even if the value was already "All platforms".
            this.SelectedPlatformFilter = null;

            // For example, profile platforms Windows, Android, Windows and Undefined give "All
            // platforms", Android, Windows: "Undefined" is dropped, duplicates are removed and the
            // rest are sorted.
            var platforms = (this.availableTemplates ?? new List<ProjectTemplate>())
                                        .SelectMany(template => template.Profiles ?? new List<ProjectProfile>())
                                        .Select(profile => profile.Platform)
                                        .Where(platform => platform != "Undefined")
                                        .Distinct()
                                        .OrderBy(platform => platform)
                                        .ToList();

            platforms.Insert(0, AllPlatformsFilterValue);

            this.AvailablePlatformsFilter = platforms;
            this.SelectedPlatformFilter = platforms.FirstOrDefault();
        }

        /// <summary>
        /// Updates the full selection from a change in the visible list. Newly selected templates
        /// are added, visible ones that were deselected are removed, and hidden ones are kept. For
        /// example, with full {A,B}, visible {B,C} and the user selecting only C, C is added and B
        /// removed, giving {A,C}.
        /// </summary>
        private void CompareAndUpdateCurrentSelectedTemplates()
        {
            if (this.isFilteringInProgress)
            {
                return;
            }

            var selectedInNotFiltered = this.selectedTemplates.Where(template => !this.currentSelectedTemplates.Contains(template)).ToList();
            var removeFromFilteredNotSelected = this.filteredAvailableTemplates.Intersect(this.currentSelectedTemplates)
                                                                                .Where(template => !this.selectedTemplates.Contains(template))
                                                                                .ToList();

            foreach (var template in removeFromFilteredNotSelected)
            {
                this.currentSelectedTemplates.Remove(template);
            }

            foreach (var template in selectedInNotFiltered)
            {
                this.currentSelectedTemplates.Add(template);
            }
        }

        /// <summary>
        /// Unsubscribes from the version service; without this, the service's event would keep this
        /// instance alive and keep reloading it.
        /// </summary>
        public void Dispose()
        {
            this.versionService.InstalledVersionsChanged -= this.VersionService_InstalledVersionsChanged;
        }

        /// <summary>
        /// True when any profile's platform equals the filter, ignoring case. Templates with no
        /// profiles never match.
        /// </summary>
        private bool TemplateContainsPlatform(ProjectTemplate template, string platform)
        {
            return template.Profiles?.Any(profile => profile.Platform?.Equals(platform, StringComparison.InvariantCultureIgnoreCase) == true) == true;
        }
    }
}
