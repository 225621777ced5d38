/*
 * Builds progress snapshots for an install: one from a download report, with speed text and a
 * percentage, and one for the extraction step, whose percentage stays null.
 */
using Evergine.Project.Properties;

namespace Evergine.Project.Models
{
    public class InstallReport
    {
        public static InstallReport FromReportDownload(DownloadReport downloadReport)
        {
            return new InstallReport()
            {
                TaskName = Resources.InstallReportDownloadTaskName,
                TaskDescription = downloadReport.GetTransferSpeedDisplayText(),
                TaskPercentage = downloadReport.GetCurrentProgressPercentage(),
            };
        }

        public static InstallReport ExtractReport()
        {
            return new InstallReport()
            {
                TaskName = Resources.InstallReportInstallTaskName,
                TaskDescription = Resources.InstallReportInstallTaskDescrption,
            };
        }

        /// <summary>
        /// Setters are private, so values come only from the two factory methods.
        /// </summary>
        public string TaskName { get; private set; }

        public string TaskDescription { get; private set; }

        public float? TaskPercentage { get; private set; }
    }
}
