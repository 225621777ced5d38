namespace Evergine.Project.Models
{
    /// <summary>
    /// Default source list and the file name that sources are kept in.
    /// </summary>
    internal class Settings
    {
        public string[] DefaultSources { get; set; }

        public string SourcesFileName { get; set; }
    }
}
