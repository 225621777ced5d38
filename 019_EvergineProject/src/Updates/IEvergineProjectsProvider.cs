/*
 * Supplies the solution projects related to a project file.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evergine.Project.Updates
{
    public interface IEvergineProjectsProvider
    {
        Task<IEnumerable<Models.SolutionProject>> GetAllProjectsAsync(string weprojPath);
    }
}
