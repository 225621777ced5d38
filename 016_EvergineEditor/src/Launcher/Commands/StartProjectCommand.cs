/*
 * Starts a project from its path through a chain of checks, each of which may end the run with a
 * dialog. The path needs the project extension and must exist on disk, and the project's engine
 * version must be known. A version that is not installed is installed through the install dialog
 * after the user agrees. Only then is the project added to the recent list and the editor
 * launched. Any exception inside the checks is logged and its message shown.
 */
namespace Evergine.Editor.Launcher.Commands
{
    using System;
    using System.IO;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Evergine.Editor.Launcher.Properties;
    using Evergine.Editor.Launcher.Services;
    using Evergine.Editor.Launcher.ViewModels;
    using Evergine.Project;
    using Microsoft.Extensions.Logging;

    /// <summary>
    /// Opens a .weproj in the editor of the engine version it uses: the version is installed
    /// first when missing (with the user's consent), the project goes to the recent list, and the
    /// editor is started (or brought to front when it already has the project open).
    /// </summary>
    public class StartProjectCommand : ICommand
    {
        /// <summary>
        /// Compared case-insensitively, so "Game.WEPROJ" is accepted as well.
        /// </summary>
        private const string ProjectExtension = ".weproj";

        private readonly ProjectsService projectsService;
        private readonly ProjectStartService projectStartService;
        private readonly RecentProjectsService recentProjectsService;
        private readonly IAppService app;
        private readonly ILogger<StartProjectCommand> logger;

        public StartProjectCommand(
            ProjectsService projectsService,
            ProjectStartService projectStartService,
            RecentProjectsService recentProjectsService,
            IAppService app,
            ILogger<StartProjectCommand> logger)
        {
            this.projectsService = projectsService;
            this.projectStartService = projectStartService;
            this.recentProjectsService = recentProjectsService;
            this.app = app;
            this.logger = logger;
        }

        public event EventHandler CanExecuteChanged;

        public bool CanExecute(object parameter) => true;

        /// <summary>
        /// The parameter is the project path.
        /// </summary>
        public async void Execute(object parameter)
        {
            await this.ExecuteAsync(parameter as string);
        }

        /// <summary>
        /// A null path (a cancelled picker) does nothing; every failure is logged and shown.
        /// </summary>
        public async Task ExecuteAsync(string projectPath)
        {
            // This check is outside the try block, so an empty path returns before anything is
            // logged or shown.
            if (string.IsNullOrEmpty(projectPath))
            {
                return;
            }

            try
            {
                if (!string.Equals(Path.GetExtension(projectPath), ProjectExtension, StringComparison.OrdinalIgnoreCase))
                {
                    this.app.ShowDialog(Resources.OpenProject_CanNotOpenTitle, Resources.OpenProject_CanNotOpenText);
                    return;
                }

                if (!File.Exists(projectPath))
                {
                    // A missing file is only removed from the recent list when the user answers
                    // yes; either way nothing is started.
                    if (this.app.ShowDialogYesNo(Resources.UpdateProject_CanNotOpenTitle, Resources.UpdateProject_CanNotOpenMessage))
                    {
                        this.recentProjectsService.RemoveProject(projectPath);
                    }

                    return;
                }

                // Only the version part of the returned tuple is used. A null version ends the run
                // with a message that names the path.
                var (version, _) = await this.projectsService.GetProjectVersionInstalled(projectPath);
                if (version == null)
                {
                    this.app.ShowDialog(Resources.OpenProject_CanNotOpenTitle, string.Format(Resources.OpenProject_CanNotOpenRecentText, projectPath));
                    return;
                }

                if (!version.Installed)
                {
                    if (!this.app.ShowDialogOkCancel(Resources.InstallEvergineVersionDialogTitle, Resources.PreparingEvergineEditorToRunErrorMessage))
                    {
                        return;
                    }

                    // Installed is checked again after the dialog returns, because the dialog can
                    // end without the version having been installed.
                    await this.app.NavigateToAsync<ProjectInstallViewModel>(parameter: version);
                    if (!version.Installed)
                    {
                        this.app.ShowDialog(Resources.GenericHttpError, Resources.PreparingEvergineEditorToRunErrorSubMessage.Trim());
                        return;
                    }
                }

                // The project joins the recent list only after every check has passed, just before
                // the editor starts.
                this.recentProjectsService.AddProject(projectPath);
                await this.projectStartService.StartProject(version.GetEditorPath(), projectPath);
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"The project '{projectPath}' can not be started.");
                this.app.ShowDialog(Resources.GenericHttpError, ex.Message);
            }
        }
    }
}
