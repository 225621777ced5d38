/*
 * Groups NuGet and add-on suggestions into two sequences, which stay null until they are assigned.
 */
using System.Collections.Generic;

namespace Evergine.Project.Updates.Suggestions
{
    public class SuggestionsSummary
    {
        public IEnumerable<NuGetPackageSuggestion> NuGets { get; set; }

        public IEnumerable<EvergineAddOnSuggestion> AddOns { get; set; }
    }
}
