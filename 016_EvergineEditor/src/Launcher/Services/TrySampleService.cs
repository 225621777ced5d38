/*
 * Fetches a sample's source archive from GitHub and unpacks it into a uniquely named folder under
 * the system temp path. DownloadSampleAsync first asks GetZipUrlAsync for the branch zip URL. It
 * then streams the response to a zip file on disk while reporting progress, extracts it, and moves
 * the contents of the archive's first top-level folder up into the returned folder. Both the
 * existence check and the download go through the one HttpClient the service holds.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Evergine.Editor.Launcher.Models;
using Evergine.Editor.Launcher.Utils;
using Evergine.Project.Models;
using Evergine.Project.Utils;

namespace Evergine.Editor.Launcher.Services
{
    /// <summary>
    /// This service downloads the sample code from a remote repository.
    /// </summary>
    public class TrySampleService
    {
        /// <summary>
        /// The archive is written under this name inside the download folder and deleted right
        /// after extraction.
        /// </summary>
        private const string TemporaryZipFileName = "source.zip";

        /// <summary>
        /// The HTTP client.
        /// </summary>
        private readonly HttpClient httpClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="TrySampleService" /> class.
        /// </summary>
        public TrySampleService()
        {
            // One client per service instance, shared by the existence check and the download.
            this.httpClient = new HttpClient();
        }

        /// <summary>
        /// Downloads and extracts the sample into a temporary folder.
        /// </summary>
        /// <param name="sample">The sample.</param>
        /// <param name="downloadProgress">The download progress.</param>
        /// <param name="cancellationToken">The cancellation token.</param>
        /// <returns>The local path of the extracted sample, or null.</returns>
        public async Task<string> DownloadSampleAsync(Sample sample, IProgress<DownloadReport> downloadProgress, CancellationToken cancellationToken = default)
        {
            var zipUrl = await this.GetZipUrlAsync(sample);

            var sampleName = sample.Uri.Split('/', StringSplitOptions.RemoveEmptyEntries)
                                       .LastOrDefault();
            if (string.IsNullOrEmpty(sampleName))
            {
                return null;
            }

            string tempFolder = Path.GetTempPath();
            // Adds the first six characters of a new GUID, for example "Repo_3f2a9c", so repeated
            // downloads of one sample get separate folders.
            var downloadLocalPath = Path.Combine(tempFolder, sampleName + "_" + Guid.NewGuid().ToString().Substring(0, 6));
            if (Directory.Exists(downloadLocalPath))
            {
                Directory.Delete(downloadLocalPath, true);
            }

            Directory.CreateDirectory(downloadLocalPath);
            var localZipPath = Path.Combine(downloadLocalPath, TemporaryZipFileName);

            // ResponseHeadersRead lets the body be copied to disk as it arrives rather than
            // buffered first; ContentLength is null when the server sends no length.
            using (var response = await this.httpClient.GetAsync(zipUrl, HttpCompletionOption.ResponseHeadersRead))
            {
                using (var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false))
                {
                    using (var fs = File.Open(localZipPath, FileMode.Create))
                    {
                        await DownloadProgressHelper.StreamToStreamAsync(contentStream, fs, response.Content.Headers.ContentLength, downloadProgress, cancellationToken);
                    }
                }
            }

            // On cancellation nothing is extracted and null is returned.
            if (cancellationToken.IsCancellationRequested)
            {
                return null;
            }

            ZipFile.ExtractToDirectory(localZipPath, downloadLocalPath);

            File.Delete(localZipPath);

            // move all files to parent directory
            var temporalSampleSubfolderPath = Directory.EnumerateDirectories(downloadLocalPath)
                                                       .FirstOrDefault();

            // A GitHub branch archive wraps everything in one folder such as "Repo-main". Since
            // the zip was just deleted, the first directory found is that folder, and its files
            // and subfolders are moved one level up.
            foreach (var file in Directory.EnumerateFiles(temporalSampleSubfolderPath))
            {
                File.Move(file, Path.Combine(downloadLocalPath, Path.GetFileName(file)));
            }

            foreach (var directory in Directory.EnumerateDirectories(temporalSampleSubfolderPath))
            {
                Directory.Move(directory, Path.Combine(downloadLocalPath, Path.GetFileName(directory)));
            }

            Directory.Delete(temporalSampleSubfolderPath, true);

            return downloadLocalPath;
        }

        /// <summary>
        /// Gets the URL that downloads the zip file.
        /// </summary>
        /// <param name="sample">The sample.</param>
        private async Task<string> GetZipUrlAsync(Sample sample)
        {
            // Github
            if (Uri.TryCreate(sample.Uri, UriKind.Absolute, out Uri uri) &&
                uri.Host == "github.com")
            {
                var zipUrl = sample.Uri + $"/archive/refs/heads/{sample.DownloadBranchName}.zip";
                // A missing repository or branch is reported as an exception instead of a null
                // URL.
                if (!await this.httpClient.CheckThatRemoteExistsAsync(zipUrl))
                {
                    throw new InvalidOperationException($"{zipUrl} does not exist");
                }

                return zipUrl;
            }

            return null;
        }
    }
}
