using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// Frame buffer importer.
    /// </summary>
    public class EvergineFrameBufferImporter : AAssetImporter<FrameBufferSource>
    {
        /// <summary>
        /// Stored by ImportHeader, though ImportData reads nothing for this asset.
        /// </summary>
        private long headerPosition = 0;

        /// <summary>
        /// Gets the extensions supported by this importer.
        /// </summary>
        /// <value>
        /// The extensions.
        /// </value>
        public override string[] Extensions => new string[] { EvergineAssetFileExtensions.FrameBufferFileExtension };

        /// <summary>
        /// Import the stream provided and return the Resource.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <returns>Resource imported.</returns>
        public override void ImportHeader(Stream stream, out FrameBufferSource resource)
        {
            // The stream is kept open after the reader is disposed.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new FrameBufferSource();
                resource.Header = AssetHeader.Read(reader);
                resource.FrameBufferInfo = FrameBufferInfoPart.Read(reader);
                this.headerPosition = reader.BaseStream.Position;
            }
        }

        /// <summary>
        /// Import specific resource data.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <param name="resource">Specific resource.</param>
        public override void ImportData(Stream stream, FrameBufferSource resource, bool rawAsset)
        {
        }
    }
}
