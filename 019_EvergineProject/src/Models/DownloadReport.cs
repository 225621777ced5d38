/*
 * Tracks the progress of one download. Each Update call stores the byte count, recomputes the
 * average speed since the first call, picks a B/s, KB/s or MB/s unit, and tells the caller whether
 * to publish a report, which after the first call happens at most about once a second. The display
 * text and percentage helpers read the values left by Update and the FileSize setter.
 */
using Evergine.Project.Properties;
using System;
using System.Diagnostics;

namespace Evergine.Project.Models
{
    public class DownloadReport
    {
        /// <summary>
        /// Binary units: 1 KB is 1024 bytes and 1 MB is 1,048,576 bytes.
        /// </summary>
        private const double KB = 1024d;
        private const double MB = 1024d * 1024d;

        /// <summary>
        /// Gets or Sets the speed of the download.
        /// </summary>
        public float Speed { get; set; }

        /// <summary>
        /// Gets or Sets the measure unit of the <see cref="Speed"/>.
        /// </summary>
        public string SpeedUnit { get; set; }

        /// <summary>
        /// Gets or Sets the downloaded bytes of the download.
        /// </summary>
        public long DownloadedBytes { get; set; }

        /// <summary>
        /// Gets or Sets the downloable file size.
        /// </summary>
        public long FileSize { get; set; }

        /// <summary>
        /// Null until the first Update call, which marks the start of timing.
        /// </summary>
        private Stopwatch reportStopwatch;
        /// <summary>
        /// Elapsed time at the last Update that returned true; it starts at zero.
        /// </summary>
        private TimeSpan lastUpdateReported;

        public bool Update(long downloaded)
        {
            this.DownloadedBytes = downloaded;

            // The first call only starts the clock and returns true, which avoids dividing by a
            // zero elapsed time.
            if (this.reportStopwatch == null)
            {
                this.reportStopwatch = Stopwatch.StartNew();
                return true;
            }

            var stopwatchElapsed = this.reportStopwatch.Elapsed;

            // Average speed since the first call, not the current rate: 2,000,000 bytes after 1 s
            // is above 1,048,576 B/s, so it shows about 1.91 MB/s.
            var bytesPerSeconds = this.DownloadedBytes / stopwatchElapsed.TotalSeconds;
            if (bytesPerSeconds > DownloadReport.MB)
            {
                // MB/s
                this.SpeedUnit = "MB/s";
                this.Speed = (float)(bytesPerSeconds / DownloadReport.MB);
            }
            else if (bytesPerSeconds > DownloadReport.KB)
            {
                // KB/s
                this.SpeedUnit = "KB/s";
                this.Speed = (float)(bytesPerSeconds / DownloadReport.KB);
            }
            else
            {
                // B/s
                this.SpeedUnit = "B/s";
                this.Speed = (float)(bytesPerSeconds);
            }

            // True only once more than a second has passed since the last true result: after a
            // report at 1.2 s, a call at 2.0 s returns false and one at 2.3 s returns true.
            var reportUpdated = (stopwatchElapsed - this.lastUpdateReported) > TimeSpan.FromSeconds(1);
            if (reportUpdated)
            {
                this.lastUpdateReported = stopwatchElapsed;
            }

            return reportUpdated;
        }

        public string GetTransferSpeedDisplayText()
        {
            return $"{Resources.InstallReportDownloadTaskDescriptionPre}{this.Speed:N2}{this.SpeedUnit}";
        }

        public float GetCurrentProgressPercentage()
        {
            // Returns 0 when FileSize is unknown or zero; otherwise 512 of 2048 bytes, for
            // example, gives 25, rounded to two decimals.
            return this.FileSize > 0 ? (float)Math.Round((DownloadedBytes / (double)this.FileSize) * 100, 2) : 0;
        }
    }
}
