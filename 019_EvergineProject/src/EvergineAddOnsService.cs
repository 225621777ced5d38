using Evergine.Project.Models;
using NuGet.Versioning;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Project
{
    public class EvergineAddOnsService
    {
        private readonly EvergineSourcesService sourcesService;
        private readonly LocalUserInstallationsEvergineSource localInstallationsSource;

        public event EventHandler InstalledAddOnsChanged;

        private Lazy<Task<IEnumerable<EvergineAddOn>>> availableAddOnsTask;

        public EvergineAddOnsService()
            : this(new DefaultEvergineSourcesService(), new LocalUserInstallationsEvergineSource())
        {
        }

        public EvergineAddOnsService(EvergineSourcesService sourcesService)
            : this(sourcesService, new LocalUserInstallationsEvergineSource())
        {
        }

        public EvergineAddOnsService(EvergineSourcesService sourcesService, LocalUserInstallationsEvergineSource installationSource)
        {
            this.sourcesService = sourcesService;
            this.sourcesService.SourcesChanged += this.EvergineSourcesService_SourcesChanged;

            this.localInstallationsSource = installationSource;

            this.ClearAvailableAddOnsCache();
        }

        private void EvergineSourcesService_SourcesChanged(object sender, EventArgs e)
        {
            this.ClearAvailableAddOnsCache();
        }

        private void ClearAvailableAddOnsCache()
        {
            // The feed and local scan runs only once, on the first request, and every caller
            // shares that task until this Lazy is replaced. Callers already holding the old task
            // keep its results, and a failed scan stays cached until the next clear.
            this.availableAddOnsTask = new Lazy<Task<IEnumerable<EvergineAddOn>>>(
            () =>
            {
                return Task.Run(() =>
                {
                    return this.InnerGetAvailableAddOns();
                });
            });
        }

        /// <summary>
        /// Gets all the addOns from all the registered Evergine sources and the local installations
        /// </summary>
        /// <returns>The available addOns, ordered by version descending.</returns>
        public Task<IEnumerable<EvergineAddOn>> GetAvailableAddOns()
        {
            return this.availableAddOnsTask.Value;
        }

        private async Task<IEnumerable<EvergineAddOn>> InnerGetAvailableAddOns()
        {
            // Feeds are queried concurrently, and one failing feed fails the whole listing.
            var addOnsPerSource = await Task.WhenAll((await this.sourcesService.GetSourcesAsync())
                .Select(async source =>
                    (await source.GetAvailableAddOnsAsync().ConfigureAwait(false))
                    .Select(data => new EvergineAddOn(data.Name, source, data.Metadata, this)))).ConfigureAwait(false);

            // Materialised because the local filter below scans this list once per local entry. A
            // feed entry wins over a local copy with the same Id.
            var availableEvergineAddOns = addOnsPerSource.SelectMany(x => x).ToList();

            // Local instalations
            var localAddOns = (await this.localInstallationsSource.GetAvailableAddOnsAsync()).Where(x => availableEvergineAddOns.All(y => y.Id != x.Name)).Select(x => new EvergineAddOn(x.Name, null, x.Metadata, this));

            // The result is a deferred query, so versions are parsed, and NuGetVersion.Parse
            // throws on a bad one, only when the caller enumerates it, and again on each
            // enumeration.
            return availableEvergineAddOns.Concat(localAddOns).OrderByDescending(x => NuGetVersion.Parse(x.Version)); // Order by version.
        }

        /// <summary>
        /// Get the addOn from the name and version
        /// </summary>
        /// <param name="name">Name of the addOn</param>
        /// <param name="version">Version of the addOn</param>
        public EvergineAddOn GetAddOn(string name, string version)
        {
            return new EvergineAddOn($"{name}.{version}", null, this);
        }

        /// <summary>
        /// Checks if addOn is already installed.
        /// </summary>
        /// <param name="addOn">The addOn to check.</param>
        public bool CheckAddOnInstalled(EvergineAddOn addOn)
        {
            var installPath = this.GetAddOnInstallPath(addOn);
            var installedFile = this.GetAddOnInstalledFile(addOn);

            // A folder without the marker file counts as not installed.
            return Directory.Exists(installPath) && File.Exists(installedFile);
        }

        public void FireInstalledAddOnsChanged()
        {
            // Cleared before raising, so handlers that reload get a fresh scan.
            this.ClearAvailableAddOnsCache();
            this.InstalledAddOnsChanged?.Invoke(this, EventArgs.Empty);
        }

        public string GetAddOnInstallPath(EvergineAddOn addOn)
        {
            return Path.Combine(this.localInstallationsSource.BaseVersionInstallPath, addOn.Name, addOn.Version);
        }

        public string GetAddOnInstalledFile(EvergineAddOn addOn)
        {
            // Name "A", Version "1.0" gives <base>/A/1.0/.installed.
            return Path.Combine(this.GetAddOnInstallPath(addOn), ".installed");
        }

        /// <summary>
        /// Check which source has the addon in it
        /// </summary>
        /// <param name="addOn">The addOn to search for</param>
        /// <returns>The source where the addOn is</returns>
        public async Task<EvergineSource> FindAddOnSource(EvergineAddOn addOn)
        {
            var resultTasks = (await this.sourcesService.GetSourcesAsync()).
                Select(async source => (await source.GetAvailableAddOnsAsync().ConfigureAwait(false))
                    .Any(x => x.Name == addOn.Id) ? source : null).ToList(); // with the search in source.GetAvailableAddOnsAsync we find which source contains the addOn

            while (resultTasks.Count > 0)
            {
                // The first feed to finish with a match wins, whatever the configured order. If
                // any finished feed's task fails, the await below rethrows and the search stops.
                var finishedTask = await Task.WhenAny(resultTasks);
                resultTasks.Remove(finishedTask);
                var result = await finishedTask;
                if (result != null)
                {
                    return result;
                }
            }

            // Reached when there are no feeds or no feed lists this Id.
            return null;
        }

        #region Core AddOns
        /// <summary>
        /// Get the addOns considered to be core addOns
        /// </summary>
        /// <returns>An array of string with the name of the core addOns</returns>
        public IEnumerable<string> GetListOfCoreAddOns()
        {
            return EvergineCoreDependencies.WepkgWhiteList;
        }

        /// <summary>
        /// Check if a given addOn is a core addOn
        /// </summary>
        /// <param name="addOn">The addOn name to check if it is core addOn</param>
        /// <returns>A bool that is true if is a core addOn</returns>
        public bool IsCoreAddOn(string addOn)
        {
            return EvergineCoreDependencies.WepkgWhiteList.Contains(addOn);
        }
        #endregion
    }
}
