/*
 * Finds the solution files next to a project file whose names start with its name and reads them
 * concurrently. It returns one entry per existing project file listed in each solution, paired
 * with the solution that lists it, so a project listed in two solutions appears twice.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Evergine.Project.Updates.Models;

namespace Evergine.Project.Updates
{
    public class SolutionProjectsProvider : IEvergineProjectsProvider
    {
        /// <summary>
        /// Matches a solution's Project(...) = line; group 1 captures the three quoted values in
        /// turn, so the second capture is the project path relative to the solution.
        /// </summary>
        private static Regex projectRegex = new("Project\\(.+\\) = (?:\"([^\"]+)\"(?:[,]\\s)*){3}", RegexOptions.Compiled | RegexOptions.Multiline);

        public async Task<IEnumerable<SolutionProject>> GetAllProjectsAsync(string weprojPath)
        {
            string projectName = Path.GetFileNameWithoutExtension(weprojPath);
            // Example: for Game.weproj, Game.sln and Game.Windows.sln in the same folder are read;
            // subfolders are not searched.
            var slnsTasks = Directory.GetFiles(Path.GetDirectoryName(weprojPath))
                              .Where(x => Path.GetFileName(x).StartsWith(projectName) && x.EndsWith(".sln"))
                              .Select(async x => await this.ExtractSlnProjects(x).ConfigureAwait(false))
                              .ToArray();

            // If reading any solution fails, the exception surfaces here when the combined task is
            // awaited.
            await Task.WhenAll(slnsTasks).ConfigureAwait(false);

            return slnsTasks.Select(task => task.Result)
                            .Select((sln) =>
                            {
                                return sln.Item2.Select(csproj => new SolutionProject(sln.Item1, csproj));
                            })
                            .SelectMany(x => x);
        }

        /// <summary>
        /// Gets the project path and the list of csproject paths 
        /// </summary>
        /// <param name="slnPath">Solution to review</param>
        /// <returns>Main Solution path, and the list of included projects</returns>
        private async Task<(string, IEnumerable<string>)> ExtractSlnProjects(string slnPath)
        {
            if (!File.Exists(slnPath))
            {
                throw new ArgumentException($"The solution file '{slnPath}' can not be found.", nameof(slnPath));
            }

            var result = new List<string>();
            using (var reader = File.OpenText(slnPath))
            {
                var content = await reader.ReadToEndAsync().ConfigureAwait(false);
                foreach (Match projectMatch in projectRegex.Matches(content).Cast<Match>())
                {
                    // Fewer than three captures means the line is not a complete project entry,
                    // and it is ignored.
                    if (projectMatch.Groups.Count > 1 && projectMatch.Groups[1].Captures.Count > 2)
                    {
                        var capturedProjects = projectMatch.Groups[1];
                        string csprojPath = Path.Combine(Path.GetDirectoryName(slnPath), capturedProjects.Captures[1].Value);
                        var fileInfo = new FileInfo(csprojPath);
                        // Entries whose path is not an existing file, such as solution folders,
                        // are dropped.
                        if (fileInfo.Exists && !fileInfo.Attributes.HasFlag(FileAttributes.Directory))
                        {
                            result.Add(csprojPath);
                        }
                    }
                }
            }

            return (slnPath, result);
        }
    }
}
