/*
 * Common base for suggestions: the proposed version and a text giving the reason.
 */
namespace Evergine.Project.Updates.Suggestions
{
    public abstract class Suggestion
    {
        public string RecommendedVersion { get; set; }

        public string Reason { get; set; }
    }
}
