using Evergine.Framework.Assets;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Texture MetaFile for *.wetx. There is no texture exporter: the source image is copied raw.
    /// </summary>
    public class TextureMetaFile : AssetMetaFileWithSource<TextureSource, FileProfile, FileExporter>
    {
        /// <summary>
        /// Metafile extension for texture assets.
        /// </summary>
        public static readonly string Extension = ".wetx";

        /// <inheritdoc/>
        public override string ExtensionMetafile => Extension;

        /// <inheritdoc/>
        public override bool NeedsToImportData => false;

        public TextureMetaFile(TextureSource resource)
            : base(resource, new FileProfile())
        {
        }

        public TextureMetaFile()
            : this(null)
        {
        }
    }
}
