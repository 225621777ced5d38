using Evergine.Framework.Assets;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Font MetaFile for *.weft
    /// </summary>
    public class FontMetaFile : AssetMetaFileWithSource<FontSource, FontProfile, FontExporter>
    {
        /// <summary>
        /// Metafile extension for font assets.
        /// </summary>
        public static readonly string Extension = ".weft";

        /// <inheritdoc/>
        public override string ExtensionMetafile { get; } = Extension;

        /// <inheritdoc/>
        public override bool NeedsToImportData { get; } = false;

        /// <summary>
        /// Initializes a new instance of the <see cref="FontMetaFile"/> class.
        /// </summary>
        public FontMetaFile()
            : this(null)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FontMetaFile"/> class.
        /// </summary>
        /// <param name="resource">The font source.</param>
        public FontMetaFile(FontSource resource)
            : base(resource, new FontProfile (resource))
        {
        }

    }
}
