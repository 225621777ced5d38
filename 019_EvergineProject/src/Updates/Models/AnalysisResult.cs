/*
 * Collects the suggestions produced during analysis; only code inside the assembly can add to
 * them, while callers get read-only access. HasSuggestions reports whether any exist, and the
 * NuGet filter returns package suggestions flagged as not automatically applicable.
 */
using Evergine.Project.Updates.Suggestions;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Project.Updates.Models
{
    public class AnalysisResult
    {
        private readonly List<Suggestion> suggestions = new List<Suggestion>();

        public IReadOnlyCollection<Suggestion> Suggestions
        {
            get
            {
                // AsReadOnly wraps the live list, so suggestions added later also appear in a view
                // that was returned earlier.
                return this.suggestions.AsReadOnly();
            }
        }

        public bool HasSuggestions
        {
            get
            {
                return this.suggestions.Any();
            }
        }

        public IEnumerable<NuGetPackageSuggestion> GetNuGetSuggestionsThatShouldBeResolvedManually()
        {
            return this.suggestions.OfType<NuGetPackageSuggestion>().Where(suggestion => !suggestion.CanBeAddedAutomatically);
        }

        internal void AddSuggestion(Suggestion suggestion)
        {
            this.suggestions.Add(suggestion);
        }
    }
}
