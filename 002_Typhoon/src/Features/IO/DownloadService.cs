/*
 * Downloads a URL into the system temporary folder and returns the saved path as a Result. The
 * response body is streamed in chunks while a 0–1 progress fraction is reported. The file name
 * comes from the Content-Disposition header, or else from the final request URI's path. When
 * checkExtension is set, that name's extension is checked against
 * FileExtensions.SupportedImportExtensions before anything is written. Cancellation and exceptions
 * are logged, any partial file is deleted, and Error is returned.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using OperationResult;
using Typhoon.PlugIns;
using static OperationResult.Helpers;

#pragma warning disable CA1848

namespace Typhoon.Features.IO
{
    /// <summary>
    /// Service that downloads remote files to the temporary folder.
    /// </summary>
    public class DownloadService
    {
        /// <summary>
        /// 64 KiB serves both as the FileStream's internal buffer size and as the chunk size of
        /// each read.
        /// </summary>
        private const int BufferSize = 65536;

        private readonly IAlertService alertService;
        private readonly ILogger logger;

        public DownloadService(IAlertService alertService, ILogger logger)
        {
            this.alertService = alertService;
            this.logger = logger;
        }

        /// <summary>
        /// The caller must pass a non-null progress, because it is reported unconditionally once
        /// the body ends; Ok carries the full temp path.
        /// </summary>
        public virtual async Task<Result<string>> DownloadFileAsync(string url, IProgress<float> progress, bool checkExtension, CancellationToken cancellationToken)
        {
            string tempFolder = Path.GetTempPath();
            // Both cancellation paths and the generic catch set this flag, so a single cleanup
            // block after the try handles them all.
            bool hasError = false;
            // Declared outside the try so the cleanup can reach it; it stays null when failure
            // happens before a name is resolved, and File.Exists(null) then returns false.
            string? filePath = null;

            try
            {
                string? fileName = null;
                var handler = new HttpClientHandler
                {
                    AllowAutoRedirect = true,
                };

                using (var client = new HttpClient(handler))
                {
                    // ResponseHeadersRead lets the body be streamed rather than buffered.
                    // EnsureSuccessStatusCode throws on a non-2xx status, and the generic catch
                    // then alerts the user.
                    var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, cancellationToken);
                    response.EnsureSuccessStatusCode();

                    var contentDisposition = response.Content.Headers.ContentDisposition;
                    if (contentDisposition != null)
                    {
                        // FileNameStar is preferred over FileName, and surrounding quotes are
                        // trimmed. GetFileName keeps only the last segment, so "a/b/scan.las"
                        // becomes "scan.las".
                        fileName = Path.GetFileName((contentDisposition.FileNameStar ?? contentDisposition.FileName)?.Trim('"'));
                    }

                    if (string.IsNullOrEmpty(fileName))
                    {
                        // With redirects allowed, RequestUri is the URI that finally answered; for
                        // example /files/scan.las?x=1 yields LocalPath /files/scan.las and the
                        // name "scan.las".
                        fileName = Path.GetFileName(response.RequestMessage!.RequestUri!.LocalPath);
                    }

                    // An existing temp file with the same name is overwritten, because the stream
                    // below opens with FileMode.Create.
                    filePath = Path.Combine(tempFolder, fileName);
                    string extension = FileExtensions.GetExtensionWithoutPeriodToLower(filePath);
                    // Both sides are lowercase, so "SCAN.LAS" matches the entry "las".
                    if (checkExtension && !FileExtensions.SupportedImportExtensions.Contains(extension))
                    {
                        string message = "Remote file: " + extension.ToUpperInvariant() + " not supported.";
                        this.alertService.Show(message, null);
                        this.logger.LogError(message);
                        // Returns before the file stream is opened, so there is nothing on disk to
                        // delete.
                        return Error();
                    }

                    // ContentLength is null when the server sends no length; -1 then disables
                    // fractional reports, and only the final 1 is reported.
                    long totalBytes = response.Content.Headers.ContentLength ?? -1L;
                    bool canReportProgress = totalBytes != -1L;

                    using (var contentStream = await response.Content.ReadAsStreamAsync())
                    using (var fileStream = new FileStream(filePath, FileMode.Create, FileAccess.Write, FileShare.None, BufferSize, true))
                    {
                        long totalRead = 0L;
                        var buffer = new byte[BufferSize];
                        bool isMoreToRead = true;

                        do
                        {
                            // A read of 0 bytes marks the end of the body, and that is the only
                            // place full completion (1) is reported.
                            int read = await contentStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken);
                            if (read == 0)
                            {
                                isMoreToRead = false;
                                progress.Report(1f);
                            }
                            else
                            {
                                await fileStream.WriteAsync(buffer, 0, read, cancellationToken);
                                totalRead += read;

                                if (canReportProgress)
                                {
                                    // For example, 131072 bytes read of 262144 reports 0.5.
                                    progress.Report((float)totalRead / totalBytes);
                                }

                                // A cancel seen after a write marks the result as failed, so the
                                // partially written file is deleted below; the token passed to
                                // ReadAsync and WriteAsync can also throw instead.
                                if (cancellationToken.IsCancellationRequested)
                                {
                                    hasError = true;
                                    this.logger.LogInformation("Download canceled by user.");
                                    break;
                                }
                            }
                        }
                        while (isMoreToRead && !cancellationToken.IsCancellationRequested);
                    }
                }
            }
            catch (OperationCanceledException ex)
            {
                // Cancellations thrown by GetAsync, ReadAsync or WriteAsync land here and are
                // logged as information without an alert.
                hasError = true;
                this.logger.LogInformation("Download canceled by user: " + ex.Message);
            }
            catch (Exception ex)
            {
                // Any other failure, including a non-success status or an I/O error, is logged and
                // shown to the user.
                hasError = true;
                this.logger.LogError(ex, ex.Message);
                this.alertService.Show("Error: " + ex.Message, "Error downloading file");
            }

            if (hasError)
            {
                // Removes the partially written file so a failed download leaves no truncated file
                // behind.
                if (File.Exists(filePath))
                {
                    File.Delete(filePath);
                }

                return Error();
            }

            return Ok(filePath!);
        }
    }
}
#pragma warning restore CA1848
