/*
 * Reads a render layer asset whose binary header and render layer info part make up its whole
 * payload, all within ImportHeader; ImportData reads nothing.
 */
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    public class EvergineRenderLayerImporter : AAssetImporter<RenderLayerSource>
    {
        private long headerPosition;

        public override string[] Extensions { get { return new string[] { EvergineAssetFileExtensions.RenderLayerFileExtension }; } }

        public override void ImportHeader(Stream stream, out RenderLayerSource resource)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                // Header has to be read before RenderLayerInfo because that is their order in the
                // stream; object initializers assign in the order written.
                resource = new RenderLayerSource{
                    Header = AssetParts.AssetHeader.Read(reader),
                    RenderLayerInfo = AssetParts.RenderLayerInfoPart.Read(reader),
                };

                this.headerPosition = reader.BaseStream.Position;
            }
        }

        public override void ImportData(Stream stream, RenderLayerSource resource, bool rawAsset = false)
        {
        }
    }
}
