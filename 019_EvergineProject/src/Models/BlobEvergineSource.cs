/*
 * Implements a package source backed by an Azure Blob Storage container, addressed by a container
 * URI with an optional SAS query. The URI is split once into host, container and query, and
 * request URLs are built from those parts. InitializeAsync reads two optional JSON descriptors
 * from the container to fill NugetFeed and WepkgsFeed. Listing add-ons then queries each wepkgs
 * feed, or the source itself, and records which feed holds which add-on; DownloadAddOnAsync later
 * relies on that record. Editor versions use the Blob list endpoint directly, and every download
 * streams through DownloadProgressHelper for progress reports.
 */
using Evergine.Project.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;

namespace Evergine.Project.Models
{
    public class BlobEvergineSource : EvergineSource
    {
        /// <summary>
        /// Client passed in by the caller and used for every listing, descriptor and download
        /// request; it is not disposed here.
        /// </summary>
        private readonly HttpClient http;

        /// <summary>
        /// The protocol and host of the container 'https://{account}.blob.core.windows.net'.
        /// </summary>
        private readonly string host;

        /// <summary>
        /// The name of the container, used as name of the source.
        /// </summary>
        private readonly string containerName;

        /// <summary>
        /// URL encoded query string without '?' (aka Blob SAS).
        /// </summary>
        private readonly string originalQuery;

        /// <summary>
        /// Maps each wepkgs feed URI to the add-ons listed from it. GetAvailableAddOnsAsync
        /// replaces it whole at the end of each listing, and DownloadAddOnAsync reads it to find
        /// which feed hosts a given add-on.
        /// </summary>
        private Dictionary<string, (string Name, EvergineAddOnMetadata Metadata)[]> addOnsFeedCache = new Dictionary<string, (string Name, EvergineAddOnMetadata Metadata)[]>();

        /// <summary>
        /// Parses the URI eagerly, so an invalid one throws here (UriFormatException or
        /// InvalidOperationException); Validate tests a URI without throwing. Name starts as the
        /// container name and may be replaced by NugetName from the descriptor during
        /// InitializeAsync.
        /// </summary>
        public BlobEvergineSource(HttpClient http, string uri)
        {
            this.http = http;
            this.Uri = uri;

            (string host, string containerName, string query) uriVariables = ExtractUriVariables(this.Uri);
            this.host = uriVariables.host;
            this.containerName = uriVariables.containerName;
            this.originalQuery = uriVariables.query;

            this.Name = this.containerName;
        }

        /// <summary>
        /// Returns true only if ExtractUriVariables accepts the URI; any exception, including one
        /// for a malformed or null URI, yields false.
        /// </summary>
        public static bool Validate(string uri)
        {
            try
            {
                _ = ExtractUriVariables(uri);

                return true;
            }
            catch 
            {
                return false;
            }
        }

        /// <summary>
        /// Parse the url to extract host, container and query.
        /// </summary>
        private static (string host, string containerName, string query) ExtractUriVariables(string uri)
        {
            // new Uri throws for null, relative or malformed input, and Validate turns that into
            // false.
            var url = new Uri(uri);

            // URI structure: {host}/{container}?{query} where query is optional.
            var host = url.AbsoluteUri.Replace(url.PathAndQuery, string.Empty);
            if (!host.EndsWith(".blob.core.windows.net"))
            {
                throw new InvalidOperationException("The source uri is not valid. It must be a valid Azure Storage Account uri host 'https://{account}.blob.core.windows.net'");
            }

            // Segments for /packages are ["/", "packages"], so exactly two segments means a bare
            // container; a deeper path such as /packages/sub gives three segments and is rejected
            // below.
            var containerName = url.Segments.Length == 2 ? url.Segments[1] : null;

            if (string.IsNullOrEmpty(containerName))
            {
                throw new InvalidOperationException("The source uri is not valid. It must be the container uri 'https://{account}.blob.core.windows.net/{container}'");
            }

            // Drops the leading '?', so ?sv=x becomes sv=x; with no query the result is an empty
            // string rather than null.
            var query = !string.IsNullOrEmpty(url.Query) ? url.Query.Substring(1) : string.Empty;

            return (host, containerName, query);
        }

        /// <summary>
        /// Runs the two descriptor loads in order. GetAvailableAddOnsAsync reads WepkgsFeed.Length,
        /// so this must finish before add-ons are listed.
        /// </summary>
        public override async Task InitializeAsync()
        {
            await this.UpdateNugetFeedAsync();
            await this.UpdateWepkgsFeedAsync();
        }

        /// <summary>
        /// Fetches the NuGet descriptor from the container root with the same SAS query. A 404 or
        /// any failure leaves NugetFeed unchanged; a successful read lets ParseNugetInfoFile set
        /// NugetFeed and possibly Name.
        /// </summary>
        private async Task UpdateNugetFeedAsync()
        {
            var nugetInfoUri = $"{this.host}/{this.containerName}/{EvergineSource.NugetFeedInfoFileName}?{this.originalQuery}";

            try
            {
                using (var response = await this.http.GetAsync(nugetInfoUri))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        // By default, we asume the same source uri of nuget.
                        return;
                    }

                    // Failure codes other than 404 throw here, and the catch below swallows them,
                    // with the same result as a missing file.
                    response.EnsureSuccessStatusCode();

                    var nugetInfoJson = await response.Content.ReadAsStringAsync();

                    this.ParseNugetInfoFile(nugetInfoJson);
                }
            }
            catch
            {
                // By default, we asume the same source uri of nuget.
            }
        }

        private async Task UpdateWepkgsFeedAsync()
        {
            // Reset to an empty array before the request, so a 404, a network error or a parse
            // failure leaves an empty list instead of null or a stale value.
            this.WepkgsFeed = new string[0];
            var wepkgsInfoUri = $"{this.host}/{this.containerName}/{EvergineSource.WepkgsFeedInfoFileName}?{this.originalQuery}";

            try
            {
                using (var response = await this.http.GetAsync(wepkgsInfoUri))
                {
                    if (response.StatusCode == HttpStatusCode.NotFound)
                    {
                        return;
                    }

                    response.EnsureSuccessStatusCode();

                    var wepkgsInfoJson = await response.Content.ReadAsStringAsync();

                    this.ParseWePkgsInfoFile(wepkgsInfoJson);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Get available versions of Evergine editor validating the packages name.
        /// <remarks>Reference -> https://docs.microsoft.com/en-us/previous-versions/azure/storage/blobs/storage-quickstart-blobs-c-sharp#list-the-blobs-in-a-container. </remarks>
        /// </summary>
        public override async Task<IEnumerable<string>> GetAvailableVersionsAsync()
        {
            // Calls the Blob list operation, filtered on the server by the editor prefix, with the
            // SAS query appended as further parameters.
            var url = $"{this.host}/{this.containerName}?restype=container&comp=list&prefix={EvergineEditorPackagePrefix}&{this.originalQuery}";

            try
            {
                using (var response = await http.GetAsync(url))
                {
                    response.EnsureSuccessStatusCode();

                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        var doc = XDocument.Load(stream);
                        // Walks EnumerationResults/Blobs/Blob/Name, keeps names that match the
                        // editor regex, and strips the extension and the prefix:
                        // Evergine.Editor.2020.1.21.1.zip becomes Evergine.Editor.2020.1.21.1 and
                        // then 2020.1.21.1.
                        return doc.Elements("EnumerationResults").Elements("Blobs").Elements("Blob").Elements("Name")
                            .Select(x => x.Value)
                            .Where(x => EvergineEditorPackageRegex.IsMatch(x))
                            .Select(x => Path.GetFileNameWithoutExtension(x).Replace(EvergineEditorPackagePrefix, string.Empty))
                            .ToArray();
                    }
                }
            }
            catch
            {
                // Any HTTP or XML failure is reported as an empty list of versions rather than as
                // an exception.
                return Enumerable.Empty<string>();
            }
        }

        /// <summary>
        /// Get available add-ons.
        /// </summary>
        public override async Task<IEnumerable<(string Name, EvergineAddOnMetadata Metadata)>> GetAvailableAddOnsAsync()
        {
            // Built as a local and assigned to the field only after all feeds are processed, so
            // the field keeps the previous map until this listing finishes.
            Dictionary<string, (string Name, EvergineAddOnMetadata Metadata)[]> addOnsFeedCache = new Dictionary<string, (string Name, EvergineAddOnMetadata Metadata)[]>();
            IEnumerable<(string Name, EvergineAddOnMetadata Metadata)> results = Enumerable.Empty<(string Name, EvergineAddOnMetadata Metadata)>();

            string[] wepkgsFeed = this.WepkgsFeed;

            // When no wepkgs feeds are configured, the source's own URI is used as the single
            // feed, so add-ons stored next to the editor packages are still found.
            if (this.originalQuery != null && wepkgsFeed.Length == 0)
            {
                wepkgsFeed = new string[] { this.Uri };
            }

            foreach (var wepkgFeed in wepkgsFeed)
            {
                try
                {
                    // Each feed is listed on its own; a feed that fails to download or parse is
                    // skipped by the empty catch and adds nothing to the results or the map.
                    using (var stream = await this.GetAvailablePackagesDataAsStreamAsync(wepkgFeed))
                    {
                        // Keeps only .wepkg blobs whose name without extension matches the add-on
                        // id regex. The Name element's parent is the Blob element, and
                        // ExtractMetadata reads its Metadata child, which is present because the
                        // listing request asks for include=metadata.
                        var doc = XDocument.Load(stream);
                        (string Name, EvergineAddOnMetadata Metadata)[] addOns = doc.Elements("EnumerationResults").Elements("Blobs").Elements("Blob").Elements("Name")
                            .Where(x => Path.GetExtension(x.Value) == ".wepkg")
                            .Where(x => EvergineAddOn.EvergineAddOnIdRegex.IsMatch(Path.GetFileNameWithoutExtension(x.Value)))
                            .Select(x => (Name: Path.GetFileNameWithoutExtension(x.Value), Metadata: this.ExtractMetadata(x.Parent)))
                            .ToArray();

                        // Keys are feed URIs, so a feed that appears twice overwrites its earlier
                        // entry.
                        addOnsFeedCache[wepkgFeed] = addOns;

                        // Concat chains the arrays that were already built, so the returned
                        // sequence holds exactly the add-ons of the feeds that succeeded.
                        results = results.Concat(addOns);
                    }
                }
                catch
                {
                }
            }

            this.addOnsFeedCache = addOnsFeedCache;

            return results;
        }

        /// <summary>
        /// Download an Evergine editor asynchronously.
        /// </summary>
        public override async Task DownloadVersionAsync(FileStream stream, string version, IProgress<DownloadReport> downloadProgress)
        {
            // Builds the blob name from the same prefix that GetAvailableVersionsAsync strips, so
            // a version string it returned maps back to its .zip; download failures propagate to
            // the caller.
            var downloadFileUrl = $"{this.host}/{this.containerName}/Evergine.Editor.{version}.zip?{this.originalQuery}";
            await this.DownloadAsync(stream, downloadProgress, downloadFileUrl).ConfigureAwait(false);
        }

        /// <summary>
        /// Download an Add-On asynchronously.
        /// </summary>
        public override async Task DownloadAddOnAsync(FileStream stream, string addOn, IProgress<DownloadReport> downloadProgress)
        {
            // Takes the first cached feed whose add-on list contains this name. Only
            // GetAvailableAddOnsAsync fills the cache; if the name is absent, the key is null and
            // ExtractUriVariables throws.
            var feed = this.addOnsFeedCache.FirstOrDefault(x => x.Value.Select(v => v.Name).Contains(addOn)).Key;
            (string host, string containerName, string query) = ExtractUriVariables(feed);

            // The download uses the feed's own host, container and SAS query, which may differ
            // from this source's.
            var downloadFileUrl = $"{host}/{containerName}/{addOn}.wepkg?{query}";
            await this.DownloadAsync(stream, downloadProgress, downloadFileUrl).ConfigureAwait(false);
        }

        /// <summary>
        /// Lists every blob in the feed's container together with its metadata and returns the XML
        /// as a stream; subclasses can override it because it is virtual. A bad URI or a failure
        /// status throws, and the caller's catch absorbs it.
        /// </summary>
        protected virtual async Task<Stream> GetAvailablePackagesDataAsStreamAsync(string addOnsFeed)
        {
            (string host, string containerName, string query) = ExtractUriVariables(addOnsFeed);

            var url = $"{host}/{containerName}?restype=container&comp=list&{query}&include=metadata";

            using (var response = await this.http.GetAsync(url))
            {
                response.EnsureSuccessStatusCode();

                using (var contentStream = await response.Content.ReadAsStreamAsync())
                {
                    // The body is copied into a MemoryStream because the response and its content
                    // stream are disposed on return. Rewinding to position 0 lets XDocument.Load
                    // read from the start, and the caller owns and disposes the returned stream.
                    MemoryStream memoryStream = new MemoryStream();
                    await contentStream.CopyToAsync(memoryStream);
                    memoryStream.Seek(0, SeekOrigin.Begin);
                    return memoryStream;
                }
            }
        }

        private async Task DownloadAsync(FileStream stream, IProgress<DownloadReport> downloadProgress, string fileUrl)
        {
            // ResponseHeadersRead returns as soon as the headers arrive, so the file streams to
            // disk with progress instead of being buffered in memory first.
            using (var response = await this.http.GetAsync(fileUrl, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false))
            {
                response.EnsureSuccessStatusCode();

                using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    // ContentLength is null when the server sends no length, and it is passed on
                    // to the progress helper as it is.
                    await DownloadProgressHelper.StreamToStreamAsync(contentStream, stream, response.Content.Headers.ContentLength, downloadProgress).ConfigureAwait(false);
                }
            }
        }

        /// <summary>
        /// Extract metadata from collection item.
        /// </summary>
        private EvergineAddOnMetadata ExtractMetadata(XElement element)
        {
            // A Blob element with no Metadata child leaves every property null through the ?.
            // chains.
            var metadataElement = element.Element("Metadata");

            // Text fields turn empty values into null through EmptyAsNull. Tags and nugets are
            // split on commas with empty entries dropped, so a,,b gives [a, b]; an empty value
            // gives an empty array, not null.
            var metadata = new EvergineAddOnMetadata
            {
                Authors = BlobEvergineSource.EmptyAsNull(metadataElement?.Element("authors")?.Value),
                Owners = BlobEvergineSource.EmptyAsNull(metadataElement?.Element("owners")?.Value),
                Description = BlobEvergineSource.EmptyAsNull(metadataElement?.Element("description")?.Value),
                Icon = BlobEvergineSource.EmptyAsNull(metadataElement?.Element("icon")?.Value),
                Tags = metadataElement?.Element("tags")?.Value?.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries),
                NuGets = metadataElement?.Element("nugets")?.Value?.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries),
            };

            return metadata;
        }

        /// <summary>
        /// Return null if empty. Needed for <see cref="EvergineAddOn"/> content properties.
        /// </summary>
        private static string EmptyAsNull(string str)
        {
            // Strings made only of whitespace are kept as they are; only null and "" map to null.
            return string.IsNullOrEmpty(str) ? null : str;
        }
    }
}
