/*
 * Keeps the list of recently opened projects as a JSON string in the launcher's RecentFiles
 * setting. Each change reads a fresh list, edits it, and saves it newest-first, capped at 200
 * entries. It then rebuilds the Windows jump list and raises RecentProjectsChanged with the edited
 * list.
 */
namespace Evergine.Editor.Launcher.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using System.Windows.Shell;
    using Evergine.Editor.Launcher.Models;
    using Newtonsoft.Json;

    public class RecentProjectsService
    {
        /// <summary>
        /// Absolute maximum recent files number. This can be overridden when showing the Recent Files controll, when it cannot show all recent files that are managed.
        /// </summary>
        private const int MaxRecentFiles = 200;
        private readonly string applicationPath;
        private readonly Application currentApplication;
        private LauncherConfiguration launcherConfig;

        public event EventHandler<List<RecentProject>> RecentProjectsChanged;

        public RecentProjectsService(Application current, LauncherConfiguration launcherConfig)
        {
            this.currentApplication = current;
            this.launcherConfig = launcherConfig;

            // Jump list entries start this same executable with the project path as their
            // argument.
            this.applicationPath = Process.GetCurrentProcess().MainModule.FileName;
        }

        public void AddProject(string project)
        {
            var recentProjects = this.GetCurrentRecentProjects();

            // Paths are compared as exact strings, so two spellings of one path become separate
            // entries.
            var recentProject = recentProjects.FirstOrDefault(x => x.Path == project);
            if (recentProject == null)
            {
                recentProject = new RecentProject { Path = project };
                // A new entry goes to the front; an existing one stays where it is in memory, and
                // the save orders entries by LastAccess.
                recentProjects.Insert(0, recentProject);
            }

            recentProject.LastAccess = DateTimeOffset.UtcNow;

            this.SaveCurrentRecentFiles(recentProjects);
            this.UpdateJumpList(recentProjects);
            // Listeners get the in-memory list, which is not sorted or capped the way the saved
            // copy is.
            this.RecentProjectsChanged?.Invoke(this, recentProjects);
        }

        public void RemoveProject(string project)
        {
            var recentProjects = this.GetCurrentRecentProjects();
            // Removes every entry with this path; when nothing matches, nothing is saved and no
            // event is raised.
            if (recentProjects.RemoveAll(x => x.Path == project) > 0)
            {
                this.SaveCurrentRecentFiles(recentProjects);
                this.UpdateJumpList(recentProjects);
                this.RecentProjectsChanged?.Invoke(this, recentProjects);
            }
        }

        public bool ExistsProject(string project)
        {
            var recentProjects = this.GetCurrentRecentProjects();
            return recentProjects.Any(x => x.Path == project);
        }

        public List<RecentProject> GetCurrentRecentProjects()
        {
            // A null result from deserializing becomes an empty list, and entries with no Path are
            // dropped.
            return JsonConvert.DeserializeObject<List<RecentProject>>(this.launcherConfig.Settings.RecentFiles)?.Where(x => x?.Path != null).ToList() ?? new();
        }

        private void SaveCurrentRecentFiles(List<RecentProject> recentProjects)
        {
            // Sorted newest first and cut to MaxRecentFiles, so with 205 entries the 5 oldest are
            // dropped from the saved setting.
            this.launcherConfig.Settings.RecentFiles = JsonConvert.SerializeObject(recentProjects.OrderByDescending(x => x.LastAccess).Take(MaxRecentFiles));
        }

        private void UpdateJumpList(List<RecentProject> recentProjects)
        {
            // Freeze is not supported because JumpItems are overridden each time a file is edited and the jumplist recalculated
            var jumpProject = recentProjects.Select(x => this.GetJumpListProjectItem(x.Path));
            // An existing jump list is cleared, refilled and applied; otherwise a new one is
            // created and attached to the application.
            var jumpList = JumpList.GetJumpList(this.currentApplication);
            if (jumpList == null)
            {
                // Both false flags keep Windows from adding its own frequent and recent
                // categories, so only the custom entries appear.
                jumpList = new JumpList(jumpProject, false, false);
                JumpList.SetJumpList(this.currentApplication, jumpList);
            }
            else
            {
                jumpList.JumpItems.Clear();
                jumpList.JumpItems.AddRange(jumpProject);
                jumpList.Apply();
            }
        }

        private JumpTask GetJumpListProjectItem(string project)
        {
            var jumpTask = new JumpTask
            {
                CustomCategory = "Recent",
                Title = Path.GetFileName(project),
                ApplicationPath = this.applicationPath,
                Arguments = $"\"{project}\"",
                WorkingDirectory = Path.GetDirectoryName(this.applicationPath),
                Description = $"{Path.GetFileName(project)} ({project})",
            };

            return jumpTask;
        }
    }
}
