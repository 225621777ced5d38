namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Profile for <see cref="DirectoryMetaFile"/>
    /// </summary>
    public class DirectoryProfile : AssetProfile
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryProfile"/> class.
        /// </summary>
        public DirectoryProfile()
        {
            // Null means no output name is set.
            this.OutputName = null;
        }

        /// <summary>
        /// Gets or sets the name of the output.
        /// </summary>
        /// <value>
        /// The name of the output.
        /// </value>
        public string OutputName { get; set; }
    }
}
