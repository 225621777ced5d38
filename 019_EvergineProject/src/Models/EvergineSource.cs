using Evergine.Project.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Evergine.Project.Models
{
    /// <summary>
    /// Evergine Nuget updater interface.
    /// </summary>
    public abstract class EvergineSource
    {
        protected const string NugetFeedInfoFileName = "nugetFeed.json";
        protected const string WepkgsFeedInfoFileName = "wepkgsFeed.json";

        protected const string EvergineEditorPackagePrefix = "Evergine.Editor.";
        /// <summary>
        /// Matches editor package blob names such as "Evergine.Editor.2020.1.21.1.zip".
        /// </summary>
        public static Regex EvergineEditorPackageRegex = new Regex(@"^Evergine\.Editor\..*\.zip$", RegexOptions.Compiled);

        // Http Client for all operations. This is required because this class manages download with a report callback.
        private static HttpClient httpClient = new HttpClient();

        /// <summary>
        /// Gets or sets the Feed name.
        /// </summary>
        public string Name { get; protected set; }

        /// <summary>
        /// Gets or sets the download source uri.
        /// </summary>
        public string Uri { get; protected set; }

        /// <summary>
        /// Gets or sets the nuget feed.
        /// </summary>
        public string NugetFeed { get; protected set; }

        /// <summary>
        /// Gets or sets the wepkgs feed uri.
        /// </summary>
        public string[] WepkgsFeed { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the feed is a local directory.
        /// </summary>
        public bool IsLocal { get; protected set; }

        /// <summary>
        /// Gets a value indicating whether the feed is a permanent.
        /// </summary>
        public bool IsPermanent { get; protected set; }

        /// <summary>
        /// Gets or sets a value indicating whether ovverride name with the name of the <see cref="NugetFeedInfoFileName"/>.
        /// </summary>
        internal bool OverrideNameFromConfig { get; set; } = true;

        /// <summary>
        /// Initializes the instance.
        /// </summary>
        public abstract Task InitializeAsync();

        /// <summary>
        /// Gets the available Evergine versions.
        /// </summary>
        /// <remarks>
        /// Example: [2019.8.10.1, 2019.8.13.1, 2020.1.21.1, 2020.1.24.3]
        /// </remarks>
        public abstract Task<IEnumerable<string>> GetAvailableVersionsAsync();

        /// <summary>
        /// Gets the available Evergine AddOns.
        /// </summary>
        public abstract Task<IEnumerable<(string Name, EvergineAddOnMetadata Metadata)>> GetAvailableAddOnsAsync();

        /// <summary>
        /// Downloads the specified version inside a stream.
        /// </summary>
        public abstract Task DownloadVersionAsync(FileStream stream, string version, IProgress<DownloadReport> downloadProgress);

        /// <summary>
        /// Downloads the specified add-on inside a stream.
        /// </summary>
        public abstract Task DownloadAddOnAsync(FileStream stream, string addOn, IProgress<DownloadReport> downloadProgress);

        /// <summary>
        /// Initialize the instance using the nugetFeedInfo file.
        /// </summary>
        protected void ParseNugetInfoFile(string nugetInfoJson)
        {
            try
            {
                var nugetInfo = JObject.Parse(nugetInfoJson);
                // A missing "NugetFeed" key throws and is logged, leaving NugetFeed and Name
                // unchanged.
                this.NugetFeed = nugetInfo["NugetFeed"].Value<string>();
                if (nugetInfo.ContainsKey("NugetName"))
                {
                    // Set to false when a caller supplied an explicit name, so the configured name
                    // is kept.
                    if (this.OverrideNameFromConfig)
                    {
                        this.Name = nugetInfo["NugetName"].Value<string>();
                    }
                }
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception parsing '{EvergineSource.NugetFeedInfoFileName}' file from source: {ex}");
            }
        }

        /// <summary>
        /// Initialize the instance using the wepkgsFeedInfo file.
        /// </summary>
        protected void ParseWePkgsInfoFile(string wepkgsInfoJson)
        {
            try
            {
                var wepkgsInfo = JObject.Parse(wepkgsInfoJson);
                // Replaces the feed list only when the whole array parses; otherwise the earlier
                // value stays.
                this.WepkgsFeed = wepkgsInfo["WepkgsFeed"].Values<string>().ToArray();
            }
            catch (Exception ex)
            {
                Trace.TraceError($"Exception parsing '{EvergineSource.WepkgsFeedInfoFileName}' file from source: {ex}");
            }
        }

        /// <summary>
        /// Create a <see cref="EvergineSource"/>
        /// </summary>
        public static EvergineSource CreateFromUri(string uri)
        {
            // Unlike TryCreateFromUri this does not validate and throws for an unsuitable blob
            // uri.
            return Path.IsPathRooted(uri)
                ? new LocalEvergineSource(uri)
                : (EvergineSource)new BlobEvergineSource(httpClient, uri);
        }

        /// <summary>
        /// Try create a <see cref="EvergineSource"/>.
        /// </summary>
        public static EvergineSource TryCreateFromUri(string uri)
        {
            return TryCreateFromUri(uri, null, false);
        }

        /// <summary>
        /// Try create a <see cref="EvergineSource"/>.
        /// </summary>
        public static EvergineSource TryCreateFromUri(string uri, string name, bool isPermanent)
        {
            EvergineSource source = null;

            // Blob is tried first; null is returned when the uri is neither a valid container uri
            // nor a valid local source.
            if (BlobEvergineSource.Validate(uri))
            {
                source = new BlobEvergineSource(httpClient, uri);
            }
            else if (LocalEvergineSource.Validate(uri))
            {
                source = new LocalEvergineSource(uri);
            }

            if (source == null)
            {
                return null;
            }

            source.IsPermanent = isPermanent;
            // An explicit name wins over the name in the nuget feed file.
            if (!string.IsNullOrEmpty(name))
            {
                source.Name = name;
                source.OverrideNameFromConfig = false;
            }

            return source;
        }

        public override bool Equals(object obj)
        {
            if (obj is EvergineSource source)
            {
                if (object.ReferenceEquals(this, source))
                {
                    return true;
                }

                // Sources compare by exact, case-sensitive Uri text; two with null Uri are equal
                // only when they are the same instance.
                return this.Uri?.Equals(source.Uri) ?? false;
            }

            return false;
        }

        public override int GetHashCode()
        {
            // Matches Equals: equal Uri strings give equal hashes.
            return this.Uri?.GetHashCode() ?? base.GetHashCode();
        }
    }
}
