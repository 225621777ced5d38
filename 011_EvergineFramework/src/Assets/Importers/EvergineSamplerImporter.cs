/*
 * Reads a sampler asset whose binary header and sampler info part make up its whole payload, all
 * within ImportHeader; ImportData reads nothing.
 */
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    public class EvergineSamplerImporter : AAssetImporter<SamplerSource>
    {
        private long headerPosition;

        public override string[] Extensions { get { return new string[] { EvergineAssetFileExtensions.SamplerFileExtension }; } }

        public override void ImportHeader(Stream stream, out SamplerSource resource)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // Header has to be read before SamplerInfo because that is their order in the
                // stream; object initializers assign in the order written.
                resource = new SamplerSource{
                    Header = AssetParts.AssetHeader.Read(reader),
                    SamplerInfo = AssetParts.SamplerInfoPart.Read(reader),
                };

                this.headerPosition = reader.BaseStream.Position;
            }
        }

        public override void ImportData(Stream stream, SamplerSource resource, bool rawAsset = false)
        {
        }
    }
}
