/*
 * Loads a texture asset. ImportHeader reads the binary header and texture info part and records
 * where the data begins. ImportData, on the same instance, seeks there to read the texture data
 * part.
 */
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    public class EvergineTextureImporter : AAssetImporter<TextureSource>
    {
        private long headerPosition;

        public override string[] Extensions { get { return new string[] { EvergineAssetFileExtensions.TextureFileExtension }; } }

        public override void ImportHeader(Stream stream, out TextureSource resource)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new TextureSource();
                resource.Header = AssetParts.AssetHeader.Read(reader);
                resource.TextureInfo = AssetParts.TextureInfoPart.Read(reader);
                this.headerPosition = reader.BaseStream.Position;
            }
        }

        public override void ImportData(Stream stream, TextureSource resource, bool rawAsset = false)
        {
            // A texture info whose data format is none has no data part after the header, so
            // TextureData stays unset and the stream is not read.
            if (resource.TextureInfo.DataFormat != TextureInfoPart.Format.none)
            {
                stream.Seek(this.headerPosition, SeekOrigin.Begin);

                using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
                {
                    resource.TextureData = AssetParts.TextureDataPart.Read(reader);
                }
            }
        }
    }
}
