using System.IO;
using Evergine.Assets.Importers.GltfModel;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Assets.Importers
{
    /// <summary>
    /// Model importer for glTF files (.gltf and .glb): the header reads the model info, the data
    /// reads nodes, buffers, meshes, skins and animations.
    /// </summary>
    public class GLTFImporter : AAssetImporter<ModelSource>
    {
        /// <inheritdoc />
        public override string[] Extensions => new string[] { ".gltf", ".glb" };

        /// <inheritdoc />
        public override void ImportHeader(Stream stream, out ModelSource resource)
        {
            resource = new GltfImporterContext(GetPath(stream), null, stream).ProcessResource();
        }

        /// <summary>
        /// Reads with a context on this stream, so a source read from its meta file (with no
        /// context of its own) gets its data too.
        /// </summary>
        public override void ImportData(Stream stream, ModelSource resource, bool rawAsset)
        {
            new GltfImporterContext(GetPath(stream), null, stream).ProcessData(resource);
        }

        /// <summary>
        /// The file path decides between .gltf and .glb and locates external buffers.
        /// </summary>
        private static string GetPath(Stream stream)
        {
            return (stream as AssetStream)?.Path ?? (stream as FileStream)?.Name;
        }
    }
}
