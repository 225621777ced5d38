using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// Particle system importer.
    /// </summary>
    public class EvergineParticleSystemImporter : AAssetImporter<ParticleSystemSource>
    {
        private long headerPosition = 0;

        /// <summary>
        /// Gets the extensions supported by this importer.
        /// </summary>
        /// <value>
        /// The extensions.
        /// </value>
        public override string[] Extensions => new string[] { EvergineAssetFileExtensions.ParticleSystemFileExtension };

        /// <summary>
        /// Import the stream provided and return the Resource.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <returns>Resource imported.</returns>
        public override void ImportHeader(Stream stream, out ParticleSystemSource resource)
        {
            // The stream is kept open after the reader is disposed.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new ParticleSystemSource();
                resource.Header = AssetHeader.Read(reader);                

                // One emitter is read per header part type, so the header's part list is taken to
                // hold only emitters. EmittersInfo must already exist on a new
                // ParticleSystemSource.
                for (int i = 0; i < resource.Header.PartTypes.Count; i++)
                {
                    var emitter = ParticleEmitterInfoPart.Read(reader);
                    resource.EmittersInfo.Add(emitter);
                }

                // Recorded though ImportData reads nothing further.
                this.headerPosition = reader.BaseStream.Position;
            }
        }

        /// <summary>
        /// Import specific resource data.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <param name="resource">Specific resource.</param>
        public override void ImportData(Stream stream, ParticleSystemSource resource, bool rawAsset)
        {
        }
    }
}
