/*
 * Metafile for effect assets with the ".wefx" extension, exported by EffectExporter with a fresh
 * EffectProfile as default; the parameterless constructor passes a null directory.
 */
using Evergine.Assets.Contents;
using Evergine.Common.Graphics;

namespace Evergine.Assets.Exporters
{
    public class EffectMetaFile : AssetMetaFileWithDirectory<EffectProfile, EffectExporter>
    {
        /// <summary>
        /// Effect metafile file extension.
        /// </summary>
        public static readonly string Extension = ".wefx";

        /// <inheritdoc/>
        public override string ExtensionMetafile => Extension;

        public EffectMetaFile(ContentDirectory assetDirectory)
            : base(assetDirectory, new EffectProfile())
        {
        }

        public EffectMetaFile()
            : this((ContentDirectory)null)
        {
        }
    }
}
