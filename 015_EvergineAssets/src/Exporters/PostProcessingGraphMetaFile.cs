using Evergine.Framework.Assets.AssetParts;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Post processing graph MetaFile for *.wepp, holding the graph info part.
    /// </summary>
    public class PostProcessingGraphMetaFile : AssetMetafile<PostProcessingGraphProfile, PostProcessingGraphExporter>
    {
        /// <summary>
        /// Metafile extension for post processing graph assets.
        /// </summary>
        public static readonly string Extension = ".wepp";

        /// <inheritdoc/>
        public override string ExtensionMetafile => Extension;

        public PostProcessingGraphInfoPart PostProcessingGraphInfo;

        public PostProcessingGraphMetaFile()
            : base(new PostProcessingGraphProfile())
        {
        }
    }
}
