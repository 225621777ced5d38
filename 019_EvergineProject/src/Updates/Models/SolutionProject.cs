/*
 * Pairs a solution path with a project path, either of which may be null, and derives the
 * project's file name from the project path.
 */
using System.IO;

namespace Evergine.Project.Updates.Models
{
    public class SolutionProject
    {
        public SolutionProject()
            : this(null, null)
        {
        }

        public SolutionProject(string solutionPath, string projectPath)
        {
            this.SolutionPath = solutionPath;
            this.ProjectPath = projectPath;
        }

        public string SolutionPath { get; set; }

        public string ProjectPath { get; set; }

        public string ProjectFileName
        {
            get
            {
                if (ProjectPath == null)
                {
                    return null;
                }

                // Example: a path ending in Game/Game.csproj gives Game.csproj.
                return Path.GetFileName(ProjectPath);
            }
        }
    }
}
