namespace Evergine.Editor.Launcher.Models
{
    /// <summary>
    /// POCO for an Evergine Sample.
    /// </summary>
    public class Sample : LauncherResource
    {
        /// <summary>
        /// Gets or sets the branch name used to download this sample.
        /// </summary>
        public string DownloadBranchName { get; set; } = "main";

        /// <summary>
        /// Gets or sets a value indicating whether this sample opens in Evergine Studio.
        /// </summary>
        public bool OpensInEvergineStudio { get; set; } = true;
    }
}
