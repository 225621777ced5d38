/*
 * Imports font assets. ImportHeader reads the asset header and font info part and records the
 * position after them. ImportData seeks back there and reads a single font data part. Both readers
 * leave the caller's stream open, and the stored position ties ImportData to the preceding
 * ImportHeader call on this instance.
 */
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    public class EvergineFontImporter : AAssetImporter<FontSource>
    {
        /// <summary>
        /// Set by ImportHeader to the offset where the font data part starts.
        /// </summary>
        private long headerPosition = 0;

        public override string[] Extensions => new string[] { EvergineAssetFileExtensions.FontFileExtension };

        public override void ImportHeader(Stream stream, out FontSource resource)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new FontSource();
                resource.Header = AssetHeader.Read(reader);
                resource.FontInfo = FontInfoPart.Read(reader);
                this.headerPosition = reader.BaseStream.Position;
            }
        }

        public override void ImportData(Stream stream, FontSource resource, bool rawAsset = false)
        {
            // Repositions the stream, since it may have been moved between the two calls.
            stream.Seek(this.headerPosition, SeekOrigin.Begin);
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource.FontData = FontDataPart.Read(reader);
            }
        }
    }
}
