/*
 * Copies one stream into another in 8 KB chunks while reporting progress through an optional
 * IProgress. A report is sent at the start, after a read whenever DownloadReport.Update signals a
 * change, and once more at the end. An unknown size is reported as 0.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Evergine.Project.Models;

namespace Evergine.Project.Utils
{
    public static class DownloadProgressHelper
    {
        public static async Task StreamToStreamAsync(Stream sourceStream, Stream destStream, long? size, IProgress<DownloadReport> downloadProgress, CancellationToken cancellationToken = default)
        {
            var downloadReport = new DownloadReport()
            {
                FileSize = size ?? 0,
            };

            // always report download started
            downloadReport.Update(0);
            downloadProgress?.Report(downloadReport);

            // read response contents and write to stream
            long totalRead = 0;
            var buffer = new byte[8192];
            bool isMoreToRead = true;

            do
            {
                // A zero-byte read marks the end of the source; Update still runs on that pass.
                var read = await sourceStream.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false);
                if (read == 0)
                {
                    isMoreToRead = false;
                }
                else
                {
                    await destStream.WriteAsync(buffer, 0, read, cancellationToken).ConfigureAwait(false);

                    totalRead += read;
                }

                if (downloadReport.Update(totalRead))
                {
                    downloadProgress?.Report(downloadReport);
                }
            }
            while (isMoreToRead && !cancellationToken.IsCancellationRequested);

            downloadProgress?.Report(downloadReport);
        }
    }
}
