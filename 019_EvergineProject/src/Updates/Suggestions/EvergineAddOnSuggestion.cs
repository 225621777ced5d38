/*
 * Suggests an add-on for the project and marks whether it is not yet installed.
 */
using Evergine.Project.Models;

namespace Evergine.Project.Updates.Suggestions
{
    public class EvergineAddOnSuggestion : Suggestion
    {
        public ProjectAddOn AddOn { get; set; }

        public bool IsNewAddOn { get; set; }
    }
}
