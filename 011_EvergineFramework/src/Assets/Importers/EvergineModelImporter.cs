/*
 * Imports model assets. ImportHeader reads the asset header and model info part and stores the
 * stream position after them. ImportData seeks back there and reads, in a fixed order, the node
 * hierarchy, then the buffers, skins, meshes and animations. The count of each part type comes
 * from the header. Because the parts are read back to back with no markers, this order must match
 * the file layout exactly.
 */
using Evergine.Framework.Assets.AssetParts;
using System.IO;
using System.Text;

namespace Evergine.Framework.Assets.Importers
{
    /// <summary>
    /// Model importer
    /// </summary>
    public class EvergineModelImporter : AAssetImporter<ModelSource>
    {
        /// <summary>
        /// Offset where the node hierarchy begins; it is written by ImportHeader and read by
        /// ImportData on the same instance.
        /// </summary>
        private long headerPosition = 0;

        /// <summary>
        /// Gets the extensions supported by this importer.
        /// </summary>
        /// <value>
        /// The extensions.
        /// </value>
        public override string[] Extensions
        {
            get
            {
                return new string[] { EvergineAssetFileExtensions.ModelFileExtension };
            }
        }

        /// <summary>
        /// Import the stream provided and return the Source header.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <returns>Source header information.</returns>
        public override void ImportHeader(Stream stream, out ModelSource resource)
        {
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource = new ModelSource();
                resource.Header = AssetHeader.Read(reader);
                resource.ModelInfo = ModelInfoPart.Read(reader);
                // The reader and the stream share one position, so stream.Position here equals
                // reader.BaseStream.Position.
                this.headerPosition = stream.Position;
            }
        }

        /// <summary>
        /// Import specific resource data.
        /// </summary>
        /// <param name="stream">Stream to import.</param>
        /// <param name="resource">Specific resource.</param>
        public override void ImportData(Stream stream, ModelSource resource, bool rawAsset)
        {
            // The stream may have moved since ImportHeader ran, so ImportData returns to the start
            // of the data section first.
            stream.Seek(this.headerPosition, SeekOrigin.Begin);
            using (var reader = new BinaryReader(stream, Encoding.UTF8, true))
            {
                resource.NodeHierarchy = NodeHierarchyPart.Read(reader);

                // The count is taken from the header rather than the stream. For example, a header
                // listing 2 buffer parts, 0 skins and 1 mesh reads two BufferParts, skips the skin
                // loop, then reads one MeshPart.
                var bufferCount = resource.Header.GetPartsNumber<BufferPart>();
                // A fresh list replaces any earlier one, so importing the data twice does not
                // append duplicates.
                resource.Buffers = new System.Collections.Generic.List<BufferPart>();
                for (int i = 0; i < bufferCount; i++)
                {
                    resource.Buffers.Add(BufferPart.Read(reader));
                }

                var skinsCount = resource.Header.GetPartsNumber<SkinPart>();
                resource.Skins = new System.Collections.Generic.List<SkinPart>();
                for (int i = 0; i < skinsCount; i++)
                {
                    resource.Skins.Add(SkinPart.Read(reader));
                }

                var meshesCount = resource.Header.GetPartsNumber<MeshPart>();
                resource.Meshes = new System.Collections.Generic.List<MeshPart>();
                for (int i = 0; i < meshesCount; i++)
                {
                    resource.Meshes.Add(MeshPart.Read(reader));
                }

                // Animations are read last. A wrong count in any earlier group would shift every
                // later read.
                var animationsCount = resource.Header.GetPartsNumber<AnimationInfoPart>();
                resource.Animations = new System.Collections.Generic.List<AnimationInfoPart>();
                for (int i = 0; i < animationsCount; i++)
                {
                    resource.Animations.Add(AnimationInfoPart.Read(reader));
                }
            }
        }
    }
}
