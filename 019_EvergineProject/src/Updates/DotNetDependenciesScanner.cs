using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Project.Updates.Models;
using NuGet.Common;
using NuGet.ProjectModel;

namespace Evergine.Project.Updates
{
    /// <summary>
    /// Reads a project's packages by running the dotnet CLI: one pass builds the restore graph, the
    /// next restores and reads project.assets.json.
    /// </summary>
    public class DotNetDependenciesScanner : INuGetDependenciesScanner
    {
        private const string LockFileName = "project.assets.json";

        /// <summary>
        /// Scans project dependencies detecting available and useable NuGet packages.
        /// </summary>
        /// <param name="projectFilePath">The project to scan</param>
        /// <returns>Installed dependencies</returns>
        public Task<ProjectDependencies> GetDependenciesAsync(string projectFilePath)
        {
            var dependenciesGraph = this.GetDependenciesGraph(projectFilePath);
            var lockFile = this.GetLockFile(dependenciesGraph);
            return Task.FromResult<ProjectDependencies>(new DotNetProjectDependencies(dependenciesGraph, lockFile));
        }

        /// <summary>
        /// Gets the project dependency graph
        /// </summary>
        /// <param name="projectFilePath">The project to scan</param>
        private DependencyGraphSpec GetDependenciesGraph(string projectFilePath)
        {
            // GetTempFileName creates an empty file that is not deleted here; the graph goes to a
            // new path with ".json" appended.
            string tempFile = Path.GetTempFileName() + ".json";
            Process dotnet = Process.Start(new ProcessStartInfo("dotnet")
            {
                UseShellExecute = true,
                Arguments = $"msbuild \"{projectFilePath}\" /t:GenerateRestoreGraphFile /p:RestoreGraphOutputPath=\"{tempFile}\"",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });

            // There is no timeout, so a dotnet process that hangs blocks the caller, and the exit
            // code is not checked.
            dotnet.WaitForExit();

            // Load runs before the cleanup, so if it throws, the temporary file is left behind.
            DependencyGraphSpec graph = DependencyGraphSpec.Load(tempFile);
            if (File.Exists(tempFile))
            {
                File.Delete(tempFile);
            }

            return graph;
        }

        /// <summary>
        /// Attempt to get the lock file of the project (<see cref="DependencyGraphSpec"/> + restore of Nuget packages)
        /// </summary>
        /// <param name="graph">The project graph</param>
        /// <returns>The lock file containing packages availability</returns>
        private LockFile GetLockFile(DependencyGraphSpec graph)
        {
            if (!graph.Projects.Any())
            {
                throw new InvalidOperationException("One project expected in dependency graph");
            }

            // Only the root project of the graph is used; any others are ignored.
            var project = graph.Restore.Any() ? graph.GetProjectSpec(graph.Restore.First()) : graph.Projects[0];

            // Run the nuget restore
            Process dotnet = Process.Start(new ProcessStartInfo("dotnet")
            {
                UseShellExecute = true,
                Arguments = $"restore \"{project.FilePath}\"",
                CreateNoWindow = true,
                WindowStyle = ProcessWindowStyle.Hidden
            });

            dotnet.WaitForExit();
            if (dotnet.ExitCode != 0)
            {
                throw new InvalidOperationException($"dotnet restore failed with exit code {dotnet.ExitCode}");
            }
            
            // Load the result package lock file
            return LockFileUtilities.GetLockFile(Path.Combine(project.RestoreMetadata.OutputPath, LockFileName), NullLogger.Instance);
        }
    }
}
