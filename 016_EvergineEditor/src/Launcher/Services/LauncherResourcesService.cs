/*
 * Keeps JSON lists of samples, learning links and support links in a hidden folder under the user
 * profile, refreshes them from URLs in the settings, and copies or downloads their images so each
 * one points at a local file. The constructor creates the folder. Each public getter then calls
 * InternalGetResourceAsync, which seeds the file from the bundled Content folder and fetches a
 * newer copy through DownloadIfNewer. It then rewrites image paths and saves the file again
 * without changing its write time. That write time is what the next conditional request sends as
 * If-Modified-Since.
 */
namespace Evergine.Editor.Launcher.Services
{
    using System;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.IO;
    using System.Linq;
    using System.Net.Http;
    using System.Threading.Tasks;
    using Evergine.Editor.Launcher.Models;
    using Microsoft.Extensions.Logging;
    using Newtonsoft.Json;

    public class LauncherResourcesService
    {
        /// <summary>
        /// After InitializeResourcesFolder this is &lt;UserProfile&gt;/.evergine/Resources, and
        /// every cached JSON file and image is written under it.
        /// </summary>
        private string baseResourcesPath;
        /// <summary>
        /// Static, so every instance shares one client for the JSON requests and the image
        /// downloads.
        /// </summary>
        private static HttpClient httpClient = new HttpClient();

        private readonly NameValueCollection settingsValues;
        private readonly ILogger<LauncherResourcesService> logger;

        public LauncherResourcesService(
            NameValueCollection settingsValues,
            ILogger<LauncherResourcesService> logger)
        {
            this.settingsValues = settingsValues;
            this.logger = logger;
            // Runs before any getter, so the Path.Combine calls in the other methods always have a
            // base folder.
            this.InitializeResourcesFolder();
        }

        private void InitializeResourcesFolder()
        {
            // Returns early once the folder is known and exists; the constructor is the only
            // caller shown, so on a new instance the field is still null and this check does not
            // apply.
            if (this.baseResourcesPath != null && Directory.Exists(this.baseResourcesPath))
            {
                return;
            }

            // The path is built in two steps so that only the outer .evergine folder gets the
            // Hidden attribute; the Resources subfolder inside it is created with default
            // attributes.
            this.baseResourcesPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".evergine");
            if (!Directory.Exists(this.baseResourcesPath))
            {
                // Create hidden folder.
                Directory.CreateDirectory(this.baseResourcesPath).Attributes = FileAttributes.Directory | FileAttributes.Hidden;
            }
            
            this.baseResourcesPath = Path.Combine(this.baseResourcesPath, "Resources");
            if (!Directory.Exists(this.baseResourcesPath))
            {
                Directory.CreateDirectory(this.baseResourcesPath);
            }
        }

        public Task<IEnumerable<Sample>> GetSampleResourcesAsync()
        {
            // NameValueCollection returns null for a missing key, and InternalGetResourceAsync
            // treats a null URL as "no remote copy", so the bundled file is used.
            return this.InternalGetResourceAsync<Sample>("Sample.json", this.settingsValues["SamplesUrl"]);
        }

        public Task<IEnumerable<Learning>> GetLearningResourcesAsync()
        {
            return this.InternalGetResourceAsync<Learning>("Learning.json", this.settingsValues["LearningUrl"]);
        }

        public Task<IEnumerable<Support>> GetSupportResourcesAsync()
        {
            return this.InternalGetResourceAsync<Support>("Support.json", this.settingsValues["SupportUrl"]);
        }

        private async Task<IEnumerable<T>> InternalGetResourceAsync<T>(string fileName, string updateUri = null)
            where T : LauncherResource
        {
            var resourceFile = Path.Combine(this.baseResourcesPath, fileName);
            // The bundled copy is used when there is no URL or no cached file yet; with no URL it
            // overwrites the cache on every call. The old write time set below makes the first
            // If-Modified-Since request older than the server file, so the remote copy is fetched.
            if (updateUri == null || !File.Exists(resourceFile))
            {
                // Save a copy from local resources.
                var localFile = Path.Combine("Content", fileName);
                File.Copy(localFile, resourceFile, true);

                // Update the write time to an older date to launch a request.
                File.SetLastWriteTimeUtc(resourceFile, new DateTime(2021, 1, 1, 0, 0, 0, DateTimeKind.Utc));
            }

            if (updateUri != null)
            {
                // Get remote resources if newer
                await DownloadIfNewer(fileName, updateUri, resourceFile);
            }

            // Reads whichever version is on disk at this point: the bundled copy, the earlier
            // cache, or a fresh download.
            var resourcesJson = await File.ReadAllTextAsync(resourceFile);
            var items = JsonConvert.DeserializeObject<List<T>>(resourcesJson);

            // Local images
            var localTasks = items
                .Where(x => x?.Image != null && !Path.IsPathRooted(x.Image) && File.Exists(Path.Combine("Content", x.Image)))
                .Select(x => this.CopyLocalImage(x));
            // The query runs here and starts one copy for each item whose Image is a relative path
            // that exists under Content. A successful copy sets Image to an absolute path, so once
            // the file is saved below, a later call skips that item.
            await Task.WhenAll(localTasks);

            // No local images
            var noLocalTasks = items.Where(x => x?.Image != null && Uri.TryCreate(x.Image, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)).Select(x => this.DownloadImage(x));
            // Only absolute http or https URLs are downloaded. After the download Image holds a
            // local file path, which no longer parses with an http scheme, so the saved item is
            // not downloaded again.
            await Task.WhenAll(noLocalTasks);

            // The write time is read before the rewrite and restored after it, so saving the new
            // image paths does not move the timestamp that DownloadIfNewer sends as
            // If-Modified-Since.
            try
            {
                // Store images path into local file.
                var writeTime = File.GetLastWriteTimeUtc(resourceFile);
                var newJson = JsonConvert.SerializeObject(items);
                File.WriteAllText(resourceFile, newJson);
                File.SetLastWriteTimeUtc(resourceFile, writeTime);
            }
            catch (Exception ex)
            {
                // A failed save is only logged, and the items are still returned with their
                // updated image paths.
                this.logger.LogWarning(ex, $"Error saving the file '{resourceFile}'.");
            }

            return items;
        }

        /// <summary>
        /// Sends a conditional GET. A 304 Not Modified reply is not a success status, so the cached
        /// file is left alone.
        /// </summary>
        private async Task DownloadIfNewer(string fileName, string updateUri, string resourceFile)
        {
            try
            {
                using var request = new HttpRequestMessage(HttpMethod.Get, updateUri);
                if (File.Exists(resourceFile))
                {
                    request.Headers.IfModifiedSince = File.GetLastWriteTimeUtc(resourceFile);
                }

                using var response = await httpClient.SendAsync(request, HttpCompletionOption.ResponseHeadersRead);
                // The body is written only when it is non-empty and its length is known. A
                // response with no Content-Length header gives null here, so it is skipped as
                // well.
                if (response.IsSuccessStatusCode && response.Content != null && response.Content.Headers.ContentLength > 0)
                {
                    using var downloadStream = await response.Content.ReadAsStreamAsync();
                    // The body goes to a temporary file first, so a transfer that fails halfway
                    // leaves the existing cache intact.
                    var tempFile = resourceFile + ".tmp";
                    using (var fileStream = new FileStream(tempFile, FileMode.Create))
                    {
                        await downloadStream.CopyToAsync(fileStream);
                    }

                    File.Copy(tempFile, resourceFile, true);
                    File.Delete(tempFile);

                    // Copies the server's Last-Modified value onto the file so the next
                    // If-Modified-Since echoes the server's own time. Without that header the
                    // local download time stays.
                    if (response.Content.Headers.LastModified.HasValue)
                    {
                        File.SetLastWriteTimeUtc(resourceFile, response.Content.Headers.LastModified.Value.UtcDateTime);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any network or disk failure is logged and the cached file is used instead.
                this.logger.LogError(ex, $"Exception updating file {fileName} from {updateUri}.");
            }
        }

        private async Task CopyLocalImage(LauncherResource item)
        {
            try
            {
                // The relative layout is kept under the resource folder: an image at
                // Content/img/a.png goes to Resources/img/a.png. The subfolders are created first.
                var source = Path.GetFullPath(Path.Combine("Content", item.Image));
                var destination = Path.GetFullPath(Path.Combine(this.baseResourcesPath, item.Image));
                Directory.CreateDirectory(Path.GetDirectoryName(destination));

                await CopyFileAsync(source, destination);

                // Image changes only after the copy succeeds. If the copy fails, Image stays
                // relative, and the next call tries the copy again.
                item.Image = destination;
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"Exception copying image from {item.Image}.");
            }
        }

        private async Task DownloadImage(LauncherResource item)
        {
            try
            {
                Uri.TryCreate(item.Image, UriKind.Absolute, out var uri);

                // The local file name is only the last segment of the URL path, so
                // /img/samples/pic.png is saved as Resources/pic.png.
                var destination = Path.Combine(this.baseResourcesPath, Path.GetFileName(uri.AbsolutePath));
                using (var fileStream = new FileStream(destination, FileMode.Create))
                using (var downloadStream = await httpClient.GetStreamAsync(item.Image))
                {
                    await downloadStream.CopyToAsync(fileStream);
                    // Set only after the whole stream has been copied, so a failed download leaves
                    // the URL in place.
                    item.Image = Path.GetFullPath(destination);
                }
            }
            catch (Exception ex)
            {
                this.logger.LogError(ex, $"Exception downloading image from {item.Image}.");
            }
        }

        /// <summary>
        /// https://docs.microsoft.com/en-us/dotnet/standard/io/how-to-copy-move-and-rename-files
        /// </summary>
        private static async Task CopyFileAsync(string sourceFile, string destinationFile)
        {
            // Asynchronous I/O with sequential-scan hints; the same 4096-byte size is used for
            // both file buffers and for the copy.
            var fileOptions = FileOptions.Asynchronous | FileOptions.SequentialScan;
            var bufferSize = 4096;
            using (var sourceStream = new FileStream(sourceFile, FileMode.Open, FileAccess.Read, FileShare.Read, bufferSize, fileOptions))
            using (var destinationStream = new FileStream(destinationFile, FileMode.Create, FileAccess.Write, FileShare.None, bufferSize, fileOptions))
            {
                // ConfigureAwait(false) lets the copy continue on any thread, since nothing after
                // it needs the caller's context.
                await sourceStream.CopyToAsync(destinationStream, bufferSize).ConfigureAwait(false);
            }
        }
    }
}
