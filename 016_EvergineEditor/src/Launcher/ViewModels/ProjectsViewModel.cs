/*
 * Backs the projects page: it shows recently opened projects newest first, each wrapped in a
 * RecentProjectViewModel that reads its engine version. It offers commands to open, create and
 * remove a project and to copy its path. The list is rebuilt in full on construction and whenever
 * the recent-projects service or the version service raises its change event. Dispose drops both
 * subscriptions, and MainViewModel.NavigateToAsync calls it when another page replaces this one,
 * so a replaced page stops rebuilding.
 */
using Evergine.Editor.Launcher.Commands;
using Evergine.Editor.Launcher.Services;
using Evergine.Editor.Utils;
using System.Windows.Input;
using Evergine.Editor.Launcher.Models;
using System.Collections.Generic;
using System.Linq;
using Evergine.Project;
using System;
using Microsoft.Extensions.Configuration;
using System.IO;
using System.Threading.Tasks;

namespace Evergine.Editor.Launcher.ViewModels
{
    public class ProjectsViewModel : BindableBase, INavigationViewModel, IDisposable
    {
        private readonly RecentProjectsService recentProjectService;
        private readonly EvergineVersionService versionService;
        private readonly ProjectsService projectsService;
        private readonly ProjectStartService projectStartService;
        private readonly IAppService app;

        /// <summary>
        /// Replaced as a whole list on each rebuild rather than edited in place, so bindings see
        /// one property change per refresh.
        /// </summary>
        private IEnumerable<RecentProjectViewModel> recentProjects;

        public IEnumerable<RecentProjectViewModel> RecentProjects
        {
            get => this.recentProjects;
            set => this.SetProperty(ref this.recentProjects, value);
        }

        public RelayCommand CreateProjectCommand { get; }

        public RelayCommand OpenProjectCommand { get; }

        public StartProjectCommand StartProjectCommand { get; }

        public ICommand CopyProjectPathCommand { get; }

        public ICommand RemoveProjectCommand { get; }

        public ProjectsViewModel(
            RecentProjectsService recentProjectService,
            EvergineVersionService versionService,
            ProjectsService projectsService,
            ProjectStartService projectStartService,
            StartProjectCommand startProjectCommand,
            IAppService app)
        {
            this.recentProjectService = recentProjectService;
            this.versionService = versionService;
            this.versionService.InstalledVersionsChanged += this.VersionService_InstalledVersionsChanged;
            this.projectsService = projectsService;
            this.projectStartService = projectStartService;
            this.recentProjectService.RecentProjectsChanged += this.RecentProjectsChanged;
            this.OpenProjectCommand = new RelayCommand(this.OnOpenProject);
            this.StartProjectCommand = startProjectCommand;
            this.app = app;
            this.RemoveProjectCommand = new RelayCommand<RecentProject>(this.RemoveProject);
            this.CopyProjectPathCommand = new RelayCommand<RecentProject>(this.CopyProjectPath);
            this.CreateProjectCommand = new RelayCommand(this.OnCreateProjectViewModel);

            // Builds the first list immediately, because InitializeAsync loads nothing.
            this.UpdateRecentProjects();
        }

        private void OnOpenProject()
        {
            // The chosen path goes straight to AddProject; the list here changes only when that
            // service raises RecentProjectsChanged.
            string projectPath = this.projectStartService.OpenProjectDialog();
            this.recentProjectService.AddProject(projectPath);
        }

        private void UpdateRecentProjects()
        {
            // Sorts by LastAccess descending, so the most recently used project comes first. Each
            // entry gets its own RecentProjectViewModel, whose Initialize starts loading version
            // data without being awaited.
            var recentsProject = this.recentProjectService.GetCurrentRecentProjects()
                .OrderByDescending(x => x.LastAccess)
                .Select(x =>
                {
                    var vm = new RecentProjectViewModel(this.versionService, this.projectsService, this.recentProjectService, this.app);
                    vm.Initialize(x);
                    return vm;
                })
                .ToList();

            this.RecentProjects = recentsProject;
        }

        /// <summary>
        /// A change in installed versions can change which versions each entry offers, so the whole
        /// list is rebuilt.
        /// </summary>
        private void VersionService_InstalledVersionsChanged(object sender, EventArgs e) => UpdateRecentProjects();

        private async void OnCreateProjectViewModel()
        {
            await this.app.NavigateToAsync<CreateProjectViewModel>();
        }

        private void RemoveProject(RecentProject project)
        {
            // Removes by path; the list refreshes only through the RecentProjectsChanged
            // subscription.
            this.recentProjectService.RemoveProject(project.Path);
        }

        private void CopyProjectPath(RecentProject project)
        {
            this.app.SetFileInClipboard(project.Path);
        }

        /// <summary>
        /// The list passed with the event is ignored; the current list is re-read from the service
        /// instead.
        /// </summary>
        private void RecentProjectsChanged(object sender, List<RecentProject> recentProjects) => this.UpdateRecentProjects();

        public Task InitializeAsync(object parameter = null) => Task.FromResult(true);

        #region IDisposable

        public void Dispose()
        {
            this.versionService.InstalledVersionsChanged -= this.VersionService_InstalledVersionsChanged;
            this.recentProjectService.RecentProjectsChanged -= this.RecentProjectsChanged;
        }

        #endregion
    }
}
