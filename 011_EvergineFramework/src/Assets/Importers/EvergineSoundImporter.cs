/*
 * Loads a sound asset in two calls on the same instance. ImportHeader reads the binary header and
 * sound info part and stores the position after them. ImportData seeks back to that position to
 * read the sound data part.
 */
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    public class EvergineSoundImporter : AAssetImporter<SoundSource>
    {
        private long headerPosition;

        public override string[] Extensions { get { return new string[] { EvergineAssetFileExtensions.SoundFileExtension }; } }

        public override void ImportHeader(Stream stream, out SoundSource resource)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new SoundSource();
                resource.Header = Framework.Assets.AssetParts.AssetHeader.Read(reader);
                resource.SoundInfo = AssetParts.SoundInfoPart.Read(reader);
                this.headerPosition = reader.BaseStream.Position;
            }
        }

        public override void ImportData(Stream stream, SoundSource resource, bool rawAsset = false)
        {
            stream.Seek(this.headerPosition, SeekOrigin.Begin);

            // The reader leaves the stream open, so the caller still owns the stream and closes
            // it.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource.SoundData = AssetParts.SoundDataPart.Read(reader);
            }
        }
    }
}
