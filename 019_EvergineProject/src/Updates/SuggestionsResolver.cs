/*
 * Applies analysis suggestions. NuGet suggestions go to project files through the csproj service;
 * add-on suggestions go into the project model, which the projects service loads and saves.
 * ResolveAsync splits the mixed list by type and finishes the package updates before it touches
 * add-ons. Package edits run concurrently, one task per project file, while add-on changes are
 * applied one after another to a single model that is written back once.
 */
using Evergine.Project.Models;
using Evergine.Project.Updates.Suggestions;
using Microsoft.Extensions.Logging;
using NuGet.Packaging.Core;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Project.Updates
{
    public class SuggestionsResolver
    {
        private readonly ProjectsService projectsService;
        private readonly CsprojService csprojService;
        private readonly ILogger logger;
        public SuggestionsResolver(ProjectsService projectsService, CsprojService csprojService, ILogger logger)
        {
            this.projectsService = projectsService;
            this.csprojService = csprojService;
            this.logger = logger;
        }

        public async Task ResolveAsync(string weproj, IEnumerable<Suggestion> suggestions)
        {
            // Count enumerates the sequence, and each OfType below enumerates it again, so a
            // lazily computed source is evaluated several times.
            logger.LogInformation($"Resolving {suggestions.Count()} suggestions for project {weproj}");
            await this.UpdateNuGetsAsync(suggestions.OfType<NuGetPackageSuggestion>()).ConfigureAwait(false);
            this.UpdateAddOns(weproj, suggestions.OfType<EvergineAddOnSuggestion>());
        }

        private async Task UpdateNuGetsAsync(IEnumerable<NuGetPackageSuggestion> nugetSuggestions)
        {
            // Suggestions that need manual handling are dropped here. The query is lazy, so Any
            // and the grouping below each run it again.
            var filteredSuggestions = nugetSuggestions.Where(suggestion => suggestion.CanBeAddedAutomatically);

            if (!filteredSuggestions.Any())
            {
                logger.LogInformation("[SuggestionsResolver] Skip NuGet packages update: no entries found.");
                return;
            }

            // Grouping by project path gives one AddOrUpdatePackageReferences call per project
            // with all of its packages, so no two tasks edit the same file. NuGetVersion.Parse
            // throws on a malformed recommended version, which faults the awaited WhenAll.
            await Task.WhenAll(filteredSuggestions
                .GroupBy(
                    suggestion => suggestion.Project.ProjectPath,
                    suggestion => new PackageIdentity(suggestion.Package.Id, NuGetVersion.Parse(suggestion.RecommendedVersion)))
                .Select(suggestion => Task.Run(() =>
                {
                    this.csprojService.AddOrUpdatePackageReferences(suggestion.Key, suggestion);
                })))
                .ConfigureAwait(false);
        }

        private void UpdateAddOns(string weproj, IEnumerable<EvergineAddOnSuggestion> addOnSuggestions)
        {
            if (!addOnSuggestions.Any())
            {
                logger.LogInformation("[SuggestionsResolver] Skip add-ons update: no entries found.");
                return;
            }

            // The model is loaded once, so all add-on changes go into one model and one save.
            ProjectModel projectModel = this.projectsService.GetProjectModel(weproj);

            foreach (var suggestion in addOnSuggestions)
            {
                // Matching on Id uses case-sensitive string equality. A matching entry is updated
                // in place; otherwise a new entry is appended.
                var installed = projectModel.Packages.FirstOrDefault(installedPackage => installedPackage.Id == suggestion.AddOn.Id);

                if (installed != null)
                {
                    installed.Version = suggestion.RecommendedVersion;
                    logger.LogInformation($"[SuggestionsResolver] Add-on {installed.Id} changes to version {installed.Version}");
                }
                else
                {
                    projectModel.Packages.Add(new ProjectAddOn { Id = suggestion.AddOn.Id, Version = suggestion.RecommendedVersion });
                    logger.LogInformation($"[SuggestionsResolver] Added new add-on {suggestion.AddOn.Id} with version {suggestion.RecommendedVersion}");
                }
            }

            this.projectsService.SaveProjectModel(projectModel, weproj);
        }
    }
}
