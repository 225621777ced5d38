using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// Material importer.
    /// </summary>
    public class EvergineMaterialImporter : AAssetImporter<MaterialSource>
    {
        /// <summary>
        /// Stored by ImportHeader, though ImportData reads nothing for materials.
        /// </summary>
        private long headerPosition = 0;

        /// <summary>
        /// Gets the extensions supported by this importer.
        /// </summary>
        /// <value>
        /// The extensions.
        /// </value>
        public override string[] Extensions => new string[] { EvergineAssetFileExtensions.MaterialFileExtension };

        /// <summary>
        /// Import the stream provided and return the Resource.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <returns>Resource imported.</returns>
        public override void ImportHeader(Stream stream, out MaterialSource resource)
        {
            // The stream is kept open after the reader is disposed.
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new MaterialSource();
                resource.Header = AssetHeader.Read(reader);
                resource.MaterialInfo = MaterialInfoPart.Read(reader);
                this.headerPosition = reader.BaseStream.Position;
            }
        }

        /// <summary>
        /// Import specific resource data.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <param name="resource">Specific resource.</param>
        public override void ImportData(Stream stream, MaterialSource resource, bool rawAsset)
        {
        }
    }
}
