using Evergine.Assets.Contents;
using Evergine.Framework.Assets;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// An asset backed by a single source file.
    /// </summary>
    public interface IAssetWithSource : IAssetMetaFile
    {
        /// <summary>
        /// The content file the asset is imported from.
        /// </summary>
        ContentFile SourceFile { get; set; }

        /// <summary>
        /// True if it needs to import data from source
        /// </summary>
        bool NeedsToImportData { get; }

        /// <summary>
        /// Gets or sets the source.
        /// </summary>
        /// <value>
        /// The source.
        /// </value>
        IAssetSource Source { get; set; }
    }
}
