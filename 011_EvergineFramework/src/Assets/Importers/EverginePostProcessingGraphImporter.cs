using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// PostProcessingGraph importer.
    /// </summary>
    public class EverginePostProcessingGraphImporter : AAssetImporter<PostProcessingGraphSource>
    {
        /// <summary>
        /// Gets the extensions supported by this importer.
        /// </summary>
        /// <value>
        /// The extensions.
        /// </value>
        public override string[] Extensions => new string[] { EvergineAssetFileExtensions.PostProcessingGraphFileExtension };

        /// <summary>
        /// Import the stream provided and return the Resource.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <returns>Resource imported.</returns>
        public override void ImportHeader(Stream stream, out PostProcessingGraphSource resource)
        {
            // Unlike the other importers no header position is kept, since ImportData reads
            // nothing.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new PostProcessingGraphSource();
                resource.Header = AssetHeader.Read(reader);
                resource.PostProcessingGraphInfo = PostProcessingGraphInfoPart.Read(reader);
            }
        }

        /// <summary>
        /// Empty; the whole graph is in PostProcessingGraphInfo.
        /// </summary>
        public override void ImportData(Stream stream, PostProcessingGraphSource resource, bool rawAsset = false)
        {
        }
    }
}
