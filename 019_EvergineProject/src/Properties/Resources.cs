/*
 * Fixed English texts for the install progress reports, returned by properties rather than read
 * from a localized resource file.
 */
namespace Evergine.Project.Properties
{
    /// <summary>
    /// Texts of the install progress reports.
    /// </summary>
    internal static class Resources
    {
        internal static string InstallReportDownloadTaskName => "Downloading";

        /// <summary>
        /// Ends with a space, so a value appended to it reads after a gap.
        /// </summary>
        internal static string InstallReportDownloadTaskDescriptionPre => "Download speed: ";

        internal static string InstallReportInstallTaskName => "Installing";

        internal static string InstallReportInstallTaskDescrption => "Extracting files...";
    }
}
