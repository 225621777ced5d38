namespace Evergine.Project.Models
{
    /// <summary>
    /// Default source list and the file name that sources are kept in.
    /// </summary>
    internal class Settings
    {
        // The configuration binder reads an empty JSON array as absent, so no defaults is an
        // empty array rather than null.
        public string[] DefaultSources { get; set; } = new string[0];

        public string SourcesFileName { get; set; }
    }
}
