/*
 * Opens projects in editor processes. StartProject checks that the file exists and resolves the
 * project version. If an editor is already running with this project's arguments it brings that
 * window to the front; otherwise it starts the editor with those arguments plus a random token. It
 * then waits until the editor prints the token or its output ends. IsProjectRunning uses the same
 * search. Because LauncherPath and AppModelId are part of the arguments used to start and to find
 * editors, they must not change between those calls.
 */
namespace Evergine.Editor.Launcher.Services
{
    using System;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Threading.Tasks;
    using Evergine.Editor.Launcher.Properties;
    using Evergine.Project;
    using Microsoft.Win32;

    public class ProjectStartService
    {
        private readonly ProjectsService projectsService;

        public ProjectStartService(ProjectsService projectsService)
        {
            this.projectsService = projectsService;
        }

        /// <summary>
        /// Part of every editor command line; changing it stops FindProjectProcess from matching
        /// editors that were started earlier.
        /// </summary>
        public string LauncherPath { get; set; }

        public string AppModelId { get; set; }

        public string OpenProjectDialog()
        {
            var open = new OpenFileDialog
            {
                CheckFileExists = true,
                Multiselect = false,
                Title = Resources.OpenProjectFile_DialogTitle,
                Filter = "Evergine Project (*.weproj)|*.weproj",
            };

            // ShowDialog returns a nullable bool, so "== true" treats a cancelled or closed dialog
            // as no selection.
            if (open.ShowDialog() == true && !string.IsNullOrEmpty(open.FileName))
            {
                return open.FileName;
            }

            return null;
        }

        public async Task StartProject(string editorPath, string project)
        {
            if (!File.Exists(project))
            {
                // Thrown before the try block, so this exception reaches the caller unwrapped.
                throw new Exception("The project file does not exist.");
            }

            try
            {
                var (projectVersion, _) = await this.projectsService.GetProjectVersionInstalled(project);
                var projectProcess = this.FindProjectProcess(editorPath, project);
                // A matching editor is already open, so no second process is started.
                if (projectProcess != null)
                {
                    WinServices.BringProcessToFront(projectProcess);
                    return;
                }

                var editorDirectory = Path.GetDirectoryName(editorPath);
                var arguments = this.GetProjectArguments(project);

                // Use a token to know when editor has opened.
                var startToken = Guid.NewGuid().ToString();

                // The token comes after the project arguments, so the command line still begins
                // with them and FindProjectProcess can match the new editor.
                using var process = new Process()
                {
                    StartInfo = new ProcessStartInfo()
                    {
                        CreateNoWindow = true,
                        UseShellExecute = false,
                        WorkingDirectory = editorDirectory,
                        FileName = editorPath,
                        Arguments = $"{arguments} -token {startToken}",
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                    },
                    EnableRaisingEvents = true,
                };

                // Becomes true when the token line arrives and false when standard output closes
                // without it.
                var startTCS = new TaskCompletionSource<bool>();
                process.OutputDataReceived += (s, ea) =>
                {
                    if (ea.Data == startToken)
                    {
                        // TrySetResult ignores any later completion, so output lines after the
                        // token cause no error.
                        startTCS.TrySetResult(true);
                    }
                    else
                    {
                        // OutputDataReceived also fires with null Data when the stream closes,
                        // meaning the editor ended its output without printing the token.
                        if (ea.Data == null)
                        {
                            startTCS.TrySetResult(false);
                        }

                        Trace.TraceInformation(ea.Data);
                    }
                };

                process.ErrorDataReceived += (s, ea) =>
                {
                    if (ea.Data != null)
                    {
                        Trace.TraceError(ea.Data);
                    }
                };

                // If Start returns false the method returns at once without waiting.
                if (process.Start())
                {
                    // The line events fire only after asynchronous reading starts, so these calls
                    // come after Start and before the await.
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // Waits for the token, or for the editor output to end without printing it.
                    await startTCS.Task.ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // Any failure in the try block, including the version lookup or the process
                // search, is traced and rethrown with the original exception as the inner one.
                Trace.TraceWarning($"The project '{project}' using editor '{editorPath}' can not be opened. {ex}");
                throw new Exception($"The editor process '{editorPath}' can not be started.", ex);
            }
        }

        public async Task<bool> IsProjectRunning(string project)
        {
            // A null version means the project cannot be tied to an editor, so it is reported as
            // not running.
            var (editorVersionInfo, _) = await this.projectsService.GetProjectVersionInstalled(project);
            if (editorVersionInfo == null)
            {
                return false;
            }

            var projectProcess = this.FindProjectProcess(editorVersionInfo.GetEditorPath(), project);
            return projectProcess != null;
        }

        /// <summary>
        /// Finds a process whose command line starts with the quoted editor path followed by this
        /// project's arguments. When editorPath is null the executable check is skipped and every
        /// process is scanned.
        /// </summary>
        private Process FindProjectProcess(string editorPath, string project)
        {
            var arguments = this.GetProjectArguments(project);

            // We search all the process of the editor that matches with project's argument
            return Process.GetProcesses()
                          .Where(x => editorPath == null || this.IsEditor(editorPath, x))
                          .FirstOrDefault(x => WinServices.GetCommandLine(x)?.StartsWith($"\"{editorPath}\" {arguments}") ?? false);
        }

        private string GetProjectArguments(string project)
        {
            // For a.weproj this gives -p "a.weproj" -appId "<AppModelId>" -launcherPath
            // "<LauncherPath>", always in this order.
            return $"-p \"{project}\" -appId \"{this.AppModelId}\" -launcherPath \"{this.LauncherPath}\"";
        }

        /// <summary>
        /// Compares the process name first. Reading MainModule can throw for processes this user
        /// may not inspect, and the catch counts those as not being the editor. The full path is
        /// compared as an exact string.
        /// </summary>
        private bool IsEditor(string editorPath, Process process)
        {
            try
            {
                return process.ProcessName == Path.GetFileNameWithoutExtension(editorPath) &&
                       process.MainModule.FileName == editorPath;
            }
            catch
            {
                return false;
            }
        }
    }
}
