/*
 * Serves engine packages and add-ons from a local directory. InitializeAsync reads the feed info
 * files in that directory and turns relative feed paths into absolute paths against it.
 * GetAvailableAddOnsAsync scans the add-on folders and caches which folder holds each add-on;
 * DownloadAddOnAsync uses that cache, so add-ons must be listed before they are downloaded.
 * Downloads copy the local file into the caller's stream and report progress.
 */
using Evergine.Project.Utils;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Project.Models
{
    public class LocalEvergineSource : EvergineSource
    {
        // Dictionary: Key - Path to packages; Value - List addOns (name, metadata)
        private Dictionary<string, (string AddOnName, EvergineAddOnMetadata AddOnMetadata)[]> addOnsFeedCache = new Dictionary<string, (string AddOnName, EvergineAddOnMetadata AddOnMetadata)[]>();

        public LocalEvergineSource(string uri)
        {
            if (!Validate(uri))
            {
                throw new InvalidOperationException("The given uri is not an existing directory.");
            }

            this.Uri = uri;
        }

        public static bool Validate(string uri)
        {
            try
            {
                return Directory.Exists(uri);
            }
            catch
            {
                return false;
            }
        }

        public override async Task InitializeAsync()
        {
            await this.UpdateNugetFeedAsync();

            await this.UpdateAddOnsFeedAsync();
        }

        /// <summary>
        /// Runs synchronously and returns a completed task.
        /// </summary>
        private Task UpdateNugetFeedAsync()
        {
            var nugetInfoPath = Path.Combine(this.Uri, NugetFeedInfoFileName);
            if (File.Exists(nugetInfoPath))
            {
                var fileContent = File.ReadAllText(nugetInfoPath);
                this.ParseNugetInfoFile(fileContent);

                if (this.NugetFeed != null && !Path.IsPathRooted(this.NugetFeed))
                {
                    // A relative feed path is resolved against the directory of the info file, for
                    // example Uri C:\feeds with feed ..\nuget gives C:\nuget.
                    this.NugetFeed = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(nugetInfoPath), this.NugetFeed));
                }
            }

            return Task.CompletedTask;
        }

        private Task UpdateAddOnsFeedAsync()
        {
            // Reset first, so a missing info file leaves an empty list rather than the previous
            // feed.
            this.WepkgsFeed = Array.Empty<string>();

            var wepkgsInfoPath = Path.Combine(this.Uri, WepkgsFeedInfoFileName);
            if (File.Exists(wepkgsInfoPath))
            {
                var fileContent = File.ReadAllText(wepkgsInfoPath);
                this.ParseWePkgsInfoFile(fileContent);

                if (this.WepkgsFeed != null)
                {
                    for (int i = 0; i < this.WepkgsFeed.Length; i++)
                    {
                        if (!Path.IsPathRooted(this.WepkgsFeed[i]))
                        {
                            // Entries are rewritten in place in the same array, each relative path
                            // resolved against the info file's directory.
                            this.WepkgsFeed[i] = Path.GetFullPath(Path.Combine(Path.GetDirectoryName(wepkgsInfoPath), this.WepkgsFeed[i]));
                        }
                    }
                }
            }

            return Task.CompletedTask;
        }

        public override Task<IEnumerable<string>> GetAvailableVersionsAsync()
        {
            // Lists files in the source directory whose names match EvergineEditorPackageRegex and
            // strips the prefix and extension; a prefix P and file Pabc.zip yield abc. ToArray
            // reads the directory now, not when the caller enumerates.
            return Task.FromResult(Directory.GetFiles(this.Uri)
                .Select(Path.GetFileName)
                .Where(x => EvergineEditorPackageRegex.IsMatch(x))
                .Select(x => Path.GetFileNameWithoutExtension(x).Replace(EvergineEditorPackagePrefix, string.Empty))
                .ToArray()
                .AsEnumerable());
        }

        public override Task<IEnumerable<(string Name, EvergineAddOnMetadata Metadata)>> GetAvailableAddOnsAsync()
        {
            var newAddOnsFeedCache = new Dictionary<string, (string AddOnName, EvergineAddOnMetadata AddOnMetadata)[]>();
            IEnumerable<(string AddOnName, EvergineAddOnMetadata AddOnMetadata)> result = Enumerable.Empty<(string AddOnName, EvergineAddOnMetadata AddOnMetadata)>();
            foreach (var wepkgFolder in this.WepkgsFeed)
            {
                var addOnsInFeed = Directory.GetFiles(wepkgFolder)
                    .Select(Path.GetFileName)
                    .Where(x => Path.GetExtension(x) == ".wepkg")
                    .Where(x => EvergineAddOn.EvergineAddOnIdRegex.IsMatch(Path.GetFileNameWithoutExtension(x)))
                    .Select(x =>
                    {
                        // Replace removes every occurrence of the prefix, not only a leading one.
                        var packageName = Path.GetFileNameWithoutExtension(x).Replace(EvergineEditorPackagePrefix, string.Empty);
                        var metadata = this.ExtractMetadata(packageName, Path.Combine(wepkgFolder, x));
                        return (AddOnName: packageName, AddOnMetadata: metadata);
                    })
                    .ToArray();

                newAddOnsFeedCache[wepkgFolder] = addOnsInFeed;
                result = result.Concat(addOnsInFeed);
            }

            // store feed information
            this.addOnsFeedCache = newAddOnsFeedCache;
            return Task.FromResult(result);
        }

        public override async Task DownloadVersionAsync(FileStream stream, string version, IProgress<DownloadReport> downloadProgress)
        {
            // Rebuilds the file name that GetAvailableVersionsAsync stripped: prefix, version,
            // then .zip.
            var file = Path.Combine(this.Uri, EvergineEditorPackagePrefix + version + ".zip");
            await this.DownloadAsync(stream, downloadProgress, file);
        }

        public override async Task DownloadAddOnAsync(FileStream stream, string package, IProgress<DownloadReport> downloadProgress)
        {
            var relativeWePkg = package + ".wepkg";
            // Finds the first cached folder whose add-on list contains this exact name, so it
            // depends on a prior GetAvailableAddOnsAsync call.
            var wepkgPath = this.addOnsFeedCache.FirstOrDefault(x => x.Value.Select(p => p.AddOnName).Contains(package)).Key;
            var file = Path.Combine(wepkgPath, relativeWePkg);
            await this.DownloadAsync(stream, downloadProgress, file);
        }

        private async Task DownloadAsync(FileStream stream, IProgress<DownloadReport> downloadProgress, string fileUrl)
        {
            // FileShare.None blocks other access while copying; the file length is passed as the
            // total used for progress.
            using var fileStream = new FileStream(fileUrl, FileMode.Open, FileAccess.Read, FileShare.None, 8192, true);
            await DownloadProgressHelper.StreamToStreamAsync(fileStream, stream, fileStream.Length, downloadProgress);
        }

        private EvergineAddOnMetadata ExtractMetadata(string packageName, string packageFilePath)
        {
            EvergineAddOnMetadata metadata = null;

            if (!File.Exists(packageFilePath))
            {
                return metadata;
            }

            try
            {
                using var fileStream = File.OpenRead(packageFilePath);
                using var zip = new ZipArchive(fileStream, ZipArchiveMode.Read);

                // Only the first .wespec entry in the archive is read; the rest are ignored.
                foreach (var entry in zip.Entries)
                {
                    var entryExtension = Path.GetExtension(entry.Name);
                    if (entryExtension == ".wespec")
                    {
                        using var stream = entry.Open();
                        var addOnSpecifications = EvergineAddOn.GetAddOnSpecification(stream, packageName);
                        metadata = AddOnSpecificationModel.ConvertTo(addOnSpecifications);
                        break;
                    }
                }
            }
            catch
            {
                // Any failure, such as an invalid archive or spec, is only traced, and the add-on
                // is listed with null metadata.
                Trace.TraceWarning($"Could not extract metadata for local add-on '{packageName}'");
            }

            return metadata;
        }
    }
}
