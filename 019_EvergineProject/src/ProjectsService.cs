/*
 * Reads and saves project models and profiles through AssetsHelper, mapping them to and from this
 * project's model types, and runs dependency analyses on a project. Each analysis builds a fresh
 * DependenciesAnalyzer, loads the project, runs an intent, updates the NuGet feeds for the highest
 * Evergine version found, and splits the suggestions into NuGet and add-on groups.
 * ResolveSuggestionsAsync merges those groups back and hands them to a SuggestionsResolver. It
 * also derives solution file paths from a .weproj path and a profile name.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Project.Updates;
using Evergine.Project.Updates.Intents;
using Evergine.Project.Updates.Models;
using Evergine.Project.Updates.Suggestions;
using Evergine.Project.Utils;
using Microsoft.Extensions.Logging;

namespace Evergine.Project
{
    public class ProjectsService
    {
        /// <summary>
        /// Used both to wrap raw version strings in Models.EvergineVersion and to update the NuGet
        /// feeds after an analysis.
        /// </summary>
        private readonly EvergineVersionService versionService;
        /// <summary>
        /// Built by the constructor rather than injected; used only to strip multi-profile encoding
        /// when building solution file names.
        /// </summary>
        private readonly MultiProfileNameEncoder profileNameEncoder;
        private readonly ILogger logger;

        public string LauncherPath { get; set; }

        public string AppModelId { get; set; }

        public ProjectsService(
            EvergineVersionService versionService,
            ILogger<ProjectsService> logger)
        {
            this.versionService = versionService;
            this.profileNameEncoder = new MultiProfileNameEncoder();
            this.logger = logger;
        }

        public Models.ProjectProfile GetProfile(string weproj, string profileName)
        {
            var profile = AssetsHelper.GetProfile(weproj, profileName);
            return Models.ProjectProfile.MapFrom(profile);
        }

        public virtual Models.ProjectModel GetProjectModel(string weproj)
        {
            var projectModel = AssetsHelper.GetProjectModel(weproj);
            return Models.ProjectModel.MapFrom(projectModel);
        }

        public virtual void SaveProjectModel(Models.ProjectModel projectModel, string weproj)
        {
            var assetsProjectModel = Models.ProjectModel.MapTo(projectModel);
            AssetsHelper.SaveProjectModel(assetsProjectModel, weproj);
        }
        
        /// <summary>
        /// The version is null when the analyzer finds no Evergine versions; load or analysis
        /// errors are traced and then rethrown.
        /// </summary>
        public async Task<(Models.EvergineVersion Version, bool HasMultipleVersions)> GetProjectVersionInstalled(string weprojPath)
        {
            try
            {
                var analyzer = this.CreateAnalyzerInstance();

                await analyzer.LoadProjectAsync(weprojPath);

                // Takes the highest version, so with mixed versions the caller should check
                // HasMultipleVersions.
                var highestVersion = analyzer.EvergineVersions.FirstOrDefault();

                var evergineVersion = highestVersion == null
                        ? null
                        : new Models.EvergineVersion(highestVersion, this.versionService);

                return (evergineVersion, analyzer.HasMultipleEvergineVersions);
            }
            catch (Exception ex)
            {
                Trace.TraceWarning($"Error finding project version for '{weprojPath}': {ex}");
                // A bare throw keeps the original stack trace after the warning is written.
                throw;
            }
        }

        public async Task<SuggestionsSummary> AnalyzeUnifyProjectVersion(string weprojPath)
        {
            var analyzer = this.CreateAnalyzerInstance();

            await analyzer.LoadProjectAsync(weprojPath);

            var results = await analyzer.AnalyzeAsync(new EngineVersionAlignmentIntent());

            // The analyzer lists the versions highest first. It is null when no versions were found.
            var biggerVersion = analyzer.EvergineVersions
                .FirstOrDefault();

            // The feeds are updated for the project's highest current version before suggestions
            // are returned, so this runs even when no suggestion is produced.
            await this.SetAdditionalNuGetFeedIfNecessaryAsync(weprojPath, biggerVersion);

            // OfType filters lazily over results.Suggestions; suggestions of any other type appear
            // in neither group.
            var suggestions = new SuggestionsSummary()
            {
                NuGets = results.Suggestions.OfType<NuGetPackageSuggestion>(),
                AddOns = results.Suggestions.OfType<EvergineAddOnSuggestion>(),
            };

            return suggestions;
        }

        /// <summary>
        /// Null or empty groups are skipped, and NuGet suggestions are queued before add-on
        /// suggestions, so the resolver receives them in that order.
        /// </summary>
        public async Task ResolveSuggestionsAsync(string weprojPath, SuggestionsSummary summary)
        {
            var resolver = new SuggestionsResolver(this, new CsprojService(), this.logger);
            var suggestions = new List<Suggestion>();
            if (summary.NuGets?.Any() == true)
            {
                suggestions.AddRange(summary.NuGets);
            }

            if (summary.AddOns?.Any() == true)
            {
                suggestions.AddRange(summary.AddOns);
            }

            await resolver.ResolveAsync(weprojPath, suggestions);
        }

        /// <summary>
        /// Same flow as AnalyzeUnifyProjectVersion, but the intent targets the requested version.
        /// </summary>
        public async Task<SuggestionsSummary> AnalyzeUpdateProjectNugetVersion(string weprojPath, Models.EvergineVersion version)
        {
            var analyzer = this.CreateAnalyzerInstance();

            await analyzer.LoadProjectAsync(weprojPath);

            var results = await analyzer.AnalyzeAsync(new EngineVersionUpdateIntent(version.Version));

            // This is the highest version already in the project after loading, not the requested
            // target version.
            var biggerVersion = analyzer.EvergineVersions
              .FirstOrDefault();

            await this.SetAdditionalNuGetFeedIfNecessaryAsync(weprojPath, biggerVersion);

            var suggestions = new SuggestionsSummary()
            {
                NuGets = results.Suggestions.OfType<NuGetPackageSuggestion>(),
                AddOns = results.Suggestions.OfType<EvergineAddOnSuggestion>(),
            };

            return suggestions;
        }

        /// <summary>
        /// Falls back to a profile named "Windows".
        /// </summary>
        public string GetSolutionFilePath(string weprojPath)
        {
            var defaultProfile = new Models.ProjectProfile()
            {
                Name = "Windows",
            };

            return this.GetSolutionFilePath(weprojPath, defaultProfile);
        }

        public string GetSolutionFilePath(string weprojPath, Models.ProjectProfile profile)
        {
            var projectName = Path.GetFileNameWithoutExtension(weprojPath);
            var directory = Path.GetDirectoryName(weprojPath);

            // Example: "C:\Proj\Game.weproj" with profile "#Mobile#Android" decodes to "Mobile"
            // and gives "C:\Proj\Game.Mobile.sln"; a plain "Windows" profile gives
            // "C:\Proj\Game.Windows.sln".
            var profileName = this.profileNameEncoder.IsMultiProfileName(profile.Name)
                            ? this.profileNameEncoder.Decode(profile.Name, false).Item1
                            : profile.Name;
            return Path.Combine(directory, projectName + "." + profileName + ".sln");
        }

        private async Task SetAdditionalNuGetFeedIfNecessaryAsync(string weprojPath, string version)
        {
            var baseProjectPath = Path.GetDirectoryName(weprojPath);
            await this.versionService.UpdateFeeds(version, baseProjectPath);
        }

        /// <summary>
        /// A new analyzer per call means no loaded project state is shared between analyses.
        /// </summary>
        private DependenciesAnalyzer CreateAnalyzerInstance()
        {
            return new DependenciesAnalyzer(
                new SolutionProjectsProvider(),
                new XmlDependenciesScanner(),
                this,
                this.logger);
        }
    }
}
