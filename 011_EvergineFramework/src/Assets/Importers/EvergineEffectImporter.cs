/*
 * Imports effect assets in two steps. ImportHeader reads the asset header and the effect info
 * part, then records where the stream stands. ImportData later seeks back to that position and
 * reads as many file parts as the effect info declares. The recorded position lives on the
 * importer instance, so ImportData must follow ImportHeader for the same stream on the same
 * importer.
 */
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// Effect importer.
    /// </summary>
    public class EvergineEffectImporter : AAssetImporter<EffectSource>
    {
        /// <summary>
        /// Offset just past the effect info part; it is written by ImportHeader and used by
        /// ImportData.
        /// </summary>
        private long headerPosition = 0;

        /// <summary>
        /// Gets the extensions supported by this importer.
        /// </summary>
        /// <value>
        /// The extensions.
        /// </value>
        public override string[] Extensions => new string[] { EvergineAssetFileExtensions.EffectFileExtension };

        /// <summary>
        /// Import the stream provided and return the Resource.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <returns>Resource imported.</returns>
        public override void ImportHeader(Stream stream, out EffectSource resource)
        {
            // The third argument keeps the caller's stream open when the reader is disposed, so
            // ImportData can still use it.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new EffectSource();
                resource.Header = AssetHeader.Read(reader);
                resource.EffectInfo = EffectInfoPart.Read(reader);
                // Must be taken after EffectInfoPart.Read, because the file parts begin
                // immediately after it.
                this.headerPosition = reader.BaseStream.Position;
            }
        }

        public override void ImportData(Stream stream, EffectSource resource, bool rawAsset)
        {
            // The stream may have moved since the header was read, so it is repositioned before
            // the file parts are read.
            stream.Seek(this.headerPosition, SeekOrigin.Begin);
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // A FileCount of 0 produces an empty array, and no bytes are read.
                var numFiles = resource.EffectInfo.FileCount;
                resource.FileDataArray = new FileInfoPart[numFiles];

                for (int i = 0; i < numFiles; i++)
                {
                    resource.FileDataArray[i] = FileInfoPart.Read(reader);
                }
            }
        }
    }
}
