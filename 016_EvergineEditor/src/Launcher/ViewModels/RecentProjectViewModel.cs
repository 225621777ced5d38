/*
 * Represents one recent project in the projects list: it reads the engine version the project
 * uses, offers installed versions as upgrade targets and runs the upgrade flow. Initialize stores
 * the project and starts Update, which fills Version, AvailableVersions and SelectedUpdateVersion.
 * The update command checks the project file and its version, asks ProjectsService to analyze the
 * NuGet version change, and opens a confirmation dialog with that summary. A confirmed result
 * re-runs Update, and the updatingData flag keeps the command inert while Update is filling in
 * data.
 */
using Evergine.Editor.Launcher.Models;
using Evergine.Editor.Launcher.Properties;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using Evergine.Project;
using Evergine.Project.Models;
using Evergine.Project.Updates.Suggestions;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using static Evergine.Editor.Launcher.ViewModels.UserConfirmationForSuggestionsDialogViewModel;

namespace Evergine.Editor.Launcher.ViewModels
{
    public class RecentProjectViewModel : BindableBase
    {
        private EvergineVersionService versionService;
        private readonly ProjectsService projectsService;
        private readonly RecentProjectsService recentProjectsService;
        private readonly IAppService app;
        private RecentProject recentProject;
        private EvergineVersion version;
        private EvergineVersion selectedUpdateVersion;
        private List<EvergineVersion> availableVersions;
        private bool updatingData;

        public RecentProjectViewModel(EvergineVersionService versionService, ProjectsService projectsService, RecentProjectsService recentProjectsService, IAppService app)
        {
            this.versionService = versionService;
            this.projectsService = projectsService;
            this.recentProjectsService = recentProjectsService;
            this.app = app;
            this.UpdateProjectCommand = new RelayCommand(this.OnUpdateProjectCommand);
        }

        public RecentProject RecentProject
        {
            get => this.recentProject;
            set => this.SetProperty(ref this.recentProject, value);
        }

        public EvergineVersion Version
        {
            get => this.version;
            set => this.SetProperty(ref this.version, value);
        }

        public List<EvergineVersion> AvailableVersions
        {
            get => this.availableVersions;
            set => this.SetProperty(ref this.availableVersions, value);
        }

        public EvergineVersion SelectedUpdateVersion
        {
            get => this.selectedUpdateVersion;
            set => this.SetProperty(ref this.selectedUpdateVersion, value);
        }

        public RelayCommand UpdateProjectCommand { get; }

        /// <summary>
        /// Being async void, it returns control to the caller at the first await, before Version
        /// and AvailableVersions are filled.
        /// </summary>
        public async void Initialize(RecentProject recentProject)
        {
            this.RecentProject = recentProject;

            await this.Update();
        }

        private async Task Update()
        {
            // If reading the project version fails, the warning is traced and Version keeps its
            // earlier value, which is null on the first run.
            this.updatingData = true;

            try
            {
                (EvergineVersion version, _) = await this.projectsService.GetProjectVersionInstalled(this.RecentProject.Path);
                this.Version = version;
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Error updating project information: {ex}");
            }

            var versions = await this.versionService.GetAvailableVersions();
            // Only installed versions are offered as upgrade targets.
            this.AvailableVersions = versions.Where(x => x.Installed).ToList();

            // Versions are matched by their Version string. When the project's own version is not
            // among the installed ones, it is appended and selected, so the selector starts on the
            // current version.
            this.SelectedUpdateVersion = this.AvailableVersions.FirstOrDefault(x => x.Version == this.Version?.Version);
            if (this.SelectedUpdateVersion == null)
            {
                this.AvailableVersions.Add(this.Version);
                this.SelectedUpdateVersion = this.Version;
            }

            this.updatingData = false;
        }

        private async void OnUpdateProjectCommand()
        {
            if (!this.updatingData)
            {
                // 1. Pre-checks
                if (!this.PreCheckProjectUpgrade(this.RecentProject.Path, this.Version))
                {
                    return;
                }

                // Used only in the description text, e.g. a path ending in Game.weproj gives Game.
                string projectName = Path.GetFileNameWithoutExtension(this.RecentProject.Path);

                // 2. Analyze what do we have to change
                SuggestionsSummary summary = await this.projectsService.AnalyzeUpdateProjectNugetVersion(this.RecentProject.Path, this.SelectedUpdateVersion);

                // The confirmation dialog gets this object as its navigation parameter; once that
                // navigation's task completes, the same object's ExplicitConfirmationValue is
                // read.
                ConfirmationData data = new ConfirmationData()
                {
                    Description = $"The project '{projectName}' version will be change from '{this.Version.Version}' to '{this.SelectedUpdateVersion.Version}'",
                    WeProj = this.RecentProject.Path,
                    Summary = summary
                };

                await this.app.NavigateToAsync<UserConfirmationForSuggestionsDialogViewModel>(parameter: data);

                // Only an explicit true refreshes the entry; false or no answer leaves the shown
                // data as it was.
                if (data.ExplicitConfirmationValue == true)
                {
                    await this.Update();
                }
            }
        }

        /// <summary>
        /// Stops the upgrade when the project file no longer exists or when no engine version could
        /// be read for it. In both cases the user is asked whether to drop the project from the
        /// recent list, and only Yes removes it.
        /// </summary>
        private bool PreCheckProjectUpgrade(string projectPath, EvergineVersion version)
        {
            if (!File.Exists(projectPath))
            {
                if (this.app.ShowDialogYesNo(Resources.UpdateProject_CanNotOpenTitle, Resources.UpdateProject_CanNotOpenMessage))
                {
                    this.recentProjectsService.RemoveProject(projectPath);
                }

                return false;
            }

            if (version == null)
            {
                if (this.app.ShowDialogYesNo(Resources.OpenProject_CanNotOpenTitle, string.Format(Resources.OpenProject_CanNotOpenRecentText, projectPath)))
                {
                    this.recentProjectsService.RemoveProject(projectPath);
                }

                return false;
            }

            return true;
        }
    }
}
