/*
 * Loads every C# project found for an Evergine project file, scans each one's NuGet dependencies
 * and turns update intents into suggestions. LoadProjectAsync must run first: it fills the
 * project-to-dependencies map, the core engine versions sorted highest first and the installed
 * add-ons, and AnalyzeAsync throws until it has. Each intent goes to a handler, and add-on and
 * alignment intents can reduce to an engine version update. That update walks every project's core
 * packages and then the core add-ons of the project file, skipping a package already suggested for
 * that project or an add-on already suggested.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Evergine.Project.Models;
using Evergine.Project.Updates.Intents;
using Evergine.Project.Updates.Models;
using Evergine.Project.Updates.Suggestions;
using Microsoft.Extensions.Logging;
using NuGet.Versioning;

namespace Evergine.Project.Updates
{
    public class DependenciesAnalyzer
    {
        private IEvergineProjectsProvider projectsProvider;
        private INuGetDependenciesScanner dependenciesScanner;
        private ProjectsService projectsService;
        private ILogger logger;
        /// <summary>
        /// Live map from each solution project to its scanned dependencies, cleared and refilled on
        /// every load; the Dependencies property wraps this same instance.
        /// </summary>
        private Dictionary<SolutionProject, ProjectDependencies> dependencies;
        /// <summary>
        /// Placeholder used when an add-on is not installed yet or a required NuGet version
        /// expression cannot be parsed; as a NuGet version it is a prerelease of 0.0.0, so it
        /// compares below released versions such as 1.0.0.
        /// </summary>
        private const string UnknownVersion = "0.0.0-unknown";

        public DependenciesAnalyzer(
            IEvergineProjectsProvider projectsProvider, 
            INuGetDependenciesScanner dependenciesScanner, 
            ProjectsService projectsService,
            ILogger logger)
        {
            this.projectsProvider = projectsProvider;
            this.dependenciesScanner = dependenciesScanner;
            this.projectsService = projectsService;
            this.logger = logger;

            dependencies = new Dictionary<SolutionProject, ProjectDependencies>();
        }

        #region API

        /// <summary>
        /// Gets loaded Project path (Empty if none)
        /// </summary>
        public string LoadedProjectPath { get; private set; }

        /// <summary>
        /// Gets a value indicating whether there is a loaded project or not.
        /// </summary>
        public bool IsLoaded => !string.IsNullOrEmpty(LoadedProjectPath);

        public IReadOnlyList<SolutionProject> SolutionProjects { get; private set; }

        public IReadOnlyDictionary<SolutionProject, ProjectDependencies> Dependencies { get; private set; }

        /// <summary>
        /// Distinct core package versions across all projects, highest first, so the first item is
        /// the newest engine version in use.
        /// </summary>
        public IReadOnlyCollection<string> EvergineVersions { get; private set; }

        /// <summary>
        /// False before any load, since a null count does not compare greater than one.
        /// </summary>
        public bool HasMultipleEvergineVersions => this.EvergineVersions?.Count > 1;

        public IEnumerable<ProjectAddOn> InstalledAddOns { get; private set; }

        /// <summary>
        /// Rebuilds all loaded state from the given project file, scanning projects one after
        /// another; if the provider yields a project equal to one already added, Dictionary.Add
        /// throws.
        /// </summary>
        public async Task LoadProjectAsync(string weproj)
        {
            this.logger.LogInformation($"[DependenciesAnalyzer] Loading {weproj} project information for analysis.");

            this.dependencies.Clear();
           
            var projects = await this.projectsProvider.GetAllProjectsAsync(weproj).ConfigureAwait(false);
            foreach (var project in projects)
            {
                var projectDeps = await this.dependenciesScanner.GetDependenciesAsync(project.ProjectPath).ConfigureAwait(false);
                this.dependencies.Add(project, projectDeps);
            }

            this.SolutionProjects = this.dependencies.Keys.ToList().AsReadOnly();
            // ReadOnlyDictionary wraps the live dictionary instead of copying it, so a later load
            // also changes what earlier callers see through it.
            this.Dependencies = new System.Collections.ObjectModel.ReadOnlyDictionary<SolutionProject, ProjectDependencies>(this.dependencies);

            // The version strings are grouped as text and sorted as NuGet versions, highest first.
            var evergineCoreVersions = this.dependencies.Values
                                                        .SelectMany(projectDeps => projectDeps?.ExplicitLibraries ?? Enumerable.Empty<PackageReference>())
                                                        .Where(library => library.IsCorePackage)
                                                        .Select(library => library.Version)
                                                        .GroupBy(library => library.ToString())
                                                        .Select(g => g.Key.ToString())
                                                        .OrderByDescending(version => AsNuGetVersion(version));

            this.EvergineVersions = evergineCoreVersions.ToList().AsReadOnly();
            // Set after the scan, so IsLoaded turns true only once projects, dependencies and
            // versions are in place.
            this.LoadedProjectPath = weproj;

            var weprojModel = projectsService.GetProjectModel(weproj);
            // Used by the add-on handler to look up the currently installed version of an add-on.
            this.InstalledAddOns = weprojModel.Packages;

            this.logger.LogInformation($"[{nameof(DependenciesAnalyzer)}] Found {this.SolutionProjects.Count} projects to be part of analysis");
        }

        /// <summary>
        /// Runs synchronously and returns a completed task; an intent of any other type yields an
        /// empty result.
        /// </summary>
        public Task<AnalysisResult> AnalyzeAsync(UpdateIntent action)
        {
            this.CheckLoaded();

            var analysis = new AnalysisResult();

            switch(action)
            {
                case EngineVersionUpdateIntent engineUpdate:
                    this.HandleEngineVersionUpdate(engineUpdate, analysis);
                    break;
                case AddOrUpdateEvergineAddOnIntent addOnUpdate:
                    this.HandleAddOrUpdateEvergineAddOn(addOnUpdate, analysis);
                    break;
                case EngineVersionAlignmentIntent alignmentIntent:
                    this.HandleEngineVersionAlignment(alignmentIntent, analysis);
                    break;
                default:
                    break;
            }
    
            return Task.FromResult(analysis);
        }

        /// <summary>
        /// Core NuGet packages are checked per project first, then the core add-ons listed in the
        /// loaded project file.
        /// </summary>
        private void HandleEngineVersionUpdate(EngineVersionUpdateIntent engineUpdate, AnalysisResult results)
        {
            foreach (var project in this.dependencies.Keys)
            {
                this.UpdateEvergineCoreNugetPackagesInProject(project, engineUpdate.NewVersion, results);
            }

            this.UpdateEvergineCoreAddOnPackagesInProject(this.LoadedProjectPath, engineUpdate.NewVersion, results);
        }

        private void HandleAddOrUpdateEvergineAddOn(AddOrUpdateEvergineAddOnIntent addOnUpdate, AnalysisResult results)
        {
            EvergineAddOn addOn = addOnUpdate.AddOn;
            // A core engine add-on is not added on its own: requesting it moves the whole engine
            // to that add-on's version.
            if (EvergineCoreDependencies.WepkgWhiteList.Contains(addOn.Name))
            {
                EngineVersionUpdateIntent update = new(addOn.Version);
                this.HandleEngineVersionUpdate(update, results);
                return;
            }
           
            var originalAddOn = this.InstalledAddOns.FirstOrDefault(p => p.Id == addOn.Name);
            // The suggestion carries the installed version, or UnknownVersion when the add-on is
            // missing, in which case it is flagged as new.
            results.AddSuggestion(new EvergineAddOnSuggestion
            {
                AddOn = new ProjectAddOn { Id = addOn.Name, Version = originalAddOn?.Version ?? UnknownVersion },
                RecommendedVersion = addOn.Version,
                IsNewAddOn = originalAddOn == null,
            });

            if (addOn.Metadata?.NuGets?.Any() != true)
            {
                this.logger.LogInformation($"[DependenciesAnalyzer] Skip: Add-on {addOn.Name} does not contain NuGet dependencies.");
                return;
            }

            var addOnNuGets = addOn.Metadata.NuGets.Select(expr => NuGetSpecification.FromExpression(expr));

            var engineCoreNuGets = addOnNuGets.Where(nuget => EvergineCoreDependencies.NuGetWhiteList.Contains(nuget.PackageName));
            var otherDependencies = addOnNuGets.Where(nuget => !EvergineCoreDependencies.NuGetWhiteList.Contains(nuget.PackageName));
            // Throws InvalidOperationException when no project file is named after the loaded
            // project, even if the add-on lists only core packages.
            var mainProject = this.GetMainProject();

            foreach (var requiredNuGetPackages in otherDependencies)
            {
                this.EvaluateNotCoreNuGet(results, addOn, mainProject, requiredNuGetPackages);
            }

            // The highest versioned core NuGet is compared with the newest loaded engine version.
            // Example: the add-on needs 3.2.0 while projects use 3.1.0 and 3.0.0, so
            // EvergineVersions starts with 3.1.0 and an update to 3.2.0 follows; a requirement of
            // 3.1.0 or lower adds nothing.
            if (engineCoreNuGets.Any())
            {
                // Check if we need an engine update
                var requiredPackageWithLastVersion = engineCoreNuGets.Where(package => package.HasVersionExpr).OrderByDescending(nuget => AsNuGetVersion(nuget.VersionExpr)).FirstOrDefault();
                var lastSelectedEngineVersion = this.EvergineVersions.FirstOrDefault();
                
                // If no engine versions were loaded, the comparison is against null and any
                // parseable expression counts as newer.
                if (!string.IsNullOrEmpty(requiredPackageWithLastVersion?.VersionExpr) && 
                    AsNuGetVersion(requiredPackageWithLastVersion.VersionExpr)?.CompareTo(AsNuGetVersion(lastSelectedEngineVersion)) > 0)
                {
                    var update = new EngineVersionUpdateIntent(requiredPackageWithLastVersion.VersionExpr);
                    this.HandleEngineVersionUpdate(update, results);
                }
            }
        }

        /// <summary>
        /// Projects that already reference the dependency get an upgrade when the required version
        /// is higher; the main project gets it as a new package when it has no reference; other
        /// projects get nothing.
        /// </summary>
        private void EvaluateNotCoreNuGet(AnalysisResult results, EvergineAddOn originalAddOn, SolutionProject mainProject, NuGetSpecification dependencyPackage)
        {
            bool hasExplicitVersion = true;
            // An expression that is not a plain version, such as a range, falls back to
            // UnknownVersion, and the suggestion is marked as not addable automatically.
            if (!NuGetVersion.TryParse(dependencyPackage.VersionExpr, out var dependencyVersion))
            {
                dependencyVersion = new NuGetVersion(UnknownVersion);
                hasExplicitVersion = false;
            }

            // Need to check what projects need this package and apply suggestion
            foreach (var project in this.dependencies.Keys)
            {
                var projectDependency = dependencies[project];
                var isMainProject = project == mainProject;

                bool updatePackage = false;
                bool isNewPackage = false;
                PackageReference dependencyUsage = projectDependency.ExplicitLibraries.FirstOrDefault(lib => lib.Id == dependencyPackage.PackageName);

                if (dependencyUsage != null) // Dependency usage found in project dependencies
                {
                    // Example: required 2.1.0 against used 2.0.0 suggests an upgrade, against
                    // 2.1.0 or 2.2.0 it does not. When the used version text does not parse, the
                    // numeric part of the required version is compared with it as text.
                    updatePackage = NuGetVersion.TryParse(dependencyUsage.Version, out var usedVersion)
                        ? dependencyVersion.CompareTo(usedVersion) > 0
                        : dependencyVersion.Version.ToString().CompareTo(dependencyUsage.Version) > 0;
                }
                else if (isMainProject) // Not found but available in main project: new project dependency
                {
                    updatePackage = true;
                    isNewPackage = true;
                }

                if (updatePackage)
                {
                    // The package holds the currently used version for existing references and the
                    // required version for new ones, while RecommendedVersion keeps the original
                    // expression.
                    results.AddSuggestion(new NuGetPackageSuggestion
                    {
                        Project = project,
                        Package = new PackageReference(dependencyPackage.PackageName, dependencyUsage?.Version ?? dependencyVersion.ToString()),
                        IsNewPackage = isNewPackage,
                        Reason = $"Dependency for {originalAddOn.Name} package",
                        RecommendedVersion = dependencyPackage.VersionExpr,
                        HasExplicitVersion = hasExplicitVersion,
                        CanBeAddedAutomatically = hasExplicitVersion
                    });
                }
            }
        }

        private SolutionProject GetMainProject()
        {
            // Example: a loaded path ending in Game.weproj looks for a project whose file name is
            // Game.csproj.
            var mainProjectFileName = Path.GetFileNameWithoutExtension(this.LoadedProjectPath) + ".csproj";
            var result = this.SolutionProjects.FirstOrDefault(project => project.ProjectFileName == mainProjectFileName);
            if (result == null)
            {
                throw new InvalidOperationException($"Couldn't find main project: {LoadedProjectPath}");
            }

            return result;
        }

        private void HandleEngineVersionAlignment(EngineVersionAlignmentIntent alignmentIntent, AnalysisResult results)
        {
            var allEngineVersions = this.EvergineVersions;

            // With exactly one version the projects already agree; with none the lookup below
            // yields null and only a warning is logged.
            if (allEngineVersions.Count() == 1) // If only one version, skip 
            {
                return;
            }

            // Select highest version
            var highestEngineVersion = allEngineVersions.FirstOrDefault();
            if (highestEngineVersion == null)
            {
                this.logger.LogWarning("No engine versions found");
                return;
            }

            // Because versions are sorted highest first, every project is pushed to the newest
            // version already in use.
            EngineVersionUpdateIntent update = new(highestEngineVersion.ToString());
            this.HandleEngineVersionUpdate(update, results);
        }
        #endregion

        /// <summary>
        /// A version that NuGet cannot parse is null, which orders below every other version.
        /// </summary>
        private static NuGetVersion AsNuGetVersion(string version) => NuGetVersion.TryParse(version, out var parsed) ? parsed : null;

        private void CheckLoaded()
        {
            if (!IsLoaded)
            {
                throw new InvalidOperationException("There are no projects loaded for analysis");
            }
        }

        /// <summary>
        /// Suggests each core package whose version differs from the target, lower targets
        /// included. A package and project pair already suggested is skipped, so repeated engine
        /// updates within one analysis add each pair once.
        /// </summary>
        private void UpdateEvergineCoreNugetPackagesInProject(SolutionProject project, string newVersion, AnalysisResult results)
        {
            // Analyze csproj
            foreach (var dependencyLibrary in this.dependencies[project].ExplicitLibraries)
            {
                if (!dependencyLibrary.IsCorePackage)
                {
                    continue;
                }

                // Plain text comparison: 3.1 and 3.1.0 count as different versions here.
                var isDifferentVersion = dependencyLibrary.Version.ToString() != newVersion;
                if (isDifferentVersion)
                {
                    IEnumerable<NuGetPackageSuggestion> currentSuggestions = results.Suggestions.OfType<NuGetPackageSuggestion>();
                    var alreadySuggested = currentSuggestions.FirstOrDefault(suggestion => suggestion.Package.Id == dependencyLibrary.Id && suggestion.Project == project) != null;
                    if (alreadySuggested)
                    {
                        continue;
                    }

                    results.AddSuggestion(new NuGetPackageSuggestion
                    {
                        IsNewPackage = false,
                        Package = dependencyLibrary,
                        Project = project,
                        Reason = "Engine version update",
                        RecommendedVersion = newVersion,
                        CanBeAddedAutomatically = true,
                        HasExplicitVersion = true
                    });
                }
            }
        }

        /// <summary>
        /// Reads the project file model again instead of using InstalledAddOns; duplicates are
        /// detected by add-on id alone, since there is a single project file.
        /// </summary>
        private void UpdateEvergineCoreAddOnPackagesInProject(string weproj, string newVersion, AnalysisResult results)
        {
            // Analyze wepkg
            var weprojModel = projectsService.GetProjectModel(weproj);
            foreach (var addOn in weprojModel.Packages)
            {    
                if (!EvergineCoreDependencies.WepkgWhiteList.Contains(addOn.Id))
                {
                    continue;
                }

                var isDifferentVersion = addOn.Version != newVersion;
                if (isDifferentVersion)
                {
                    IEnumerable<EvergineAddOnSuggestion> currentSuggestions = results.Suggestions.OfType<EvergineAddOnSuggestion>();
                    var alreadySuggested = currentSuggestions.FirstOrDefault(suggestion => suggestion.AddOn.Id == addOn.Id) != null;
                    if (alreadySuggested)
                    {
                        continue;
                    }

                    results.AddSuggestion(new EvergineAddOnSuggestion
                    {
                        AddOn = addOn,
                        RecommendedVersion = newVersion,
                        Reason = "Engine version update",
                    });
                }
            }
        }
    }
}
