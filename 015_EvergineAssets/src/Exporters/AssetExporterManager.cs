using Evergine.Assets.Contents;
using Evergine.Common.Serialization;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Registry of the exporter of each meta file type, and the reading and writing of meta files
    /// (YAML) in content directories.
    /// </summary>
    public static class AssetExporterManager
    {
        /// <summary>
        /// One exporter per meta file type. Textures have no exporter of their own and are copied
        /// raw.
        /// </summary>
        public static readonly Dictionary<Type, IAssetExporter> AssetExporters = new Dictionary<Type, IAssetExporter>
        {
            { typeof(FileMetaFile), new FileExporter() },
            { typeof(TextureMetaFile), new FileExporter() },
            { typeof(DirectoryMetaFile), new DirectoryExporter() },
            { typeof(EffectMetaFile), new EffectExporter() },
            { typeof(MaterialMetaFile), new MaterialExporter() },
            { typeof(ModelMetaFile), new ModelExporter() },
            { typeof(FontMetaFile), new FontExporter() },
            { typeof(ParticlesMetaFile), new ParticlesExporter() },
            { typeof(FrameBufferMetaFile), new FrameBufferExporter() },
            { typeof(CustomTextureMetaFile), new CustomTextureExporter() },
            { typeof(PostProcessingGraphMetaFile), new PostProcessingGraphExporter() },
            { typeof(SamplerMetaFile), new SamplerExporter() },
        };

        /// <summary>
        /// Meta file extension (with the dot) to meta file type.
        /// </summary>
        private static readonly Dictionary<string, Type> MetaFileTypes = new Dictionary<string, Type>
        {
            { FileMetaFile.Extension, typeof(FileMetaFile) },
            { TextureMetaFile.Extension, typeof(TextureMetaFile) },
            { DirectoryMetaFile.Extension, typeof(DirectoryMetaFile) },
            { EffectMetaFile.Extension, typeof(EffectMetaFile) },
            { MaterialMetaFile.Extension, typeof(MaterialMetaFile) },
            { ModelMetaFile.Extension, typeof(ModelMetaFile) },
            { FontMetaFile.Extension, typeof(FontMetaFile) },
            { ParticlesMetaFile.Extension, typeof(ParticlesMetaFile) },
            { FrameBufferMetaFile.Extension, typeof(FrameBufferMetaFile) },
            { CustomTextureMetaFile.Extension, typeof(CustomTextureMetaFile) },
            { PostProcessingGraphMetaFile.Extension, typeof(PostProcessingGraphMetaFile) },
            { SamplerMetaFile.Extension, typeof(SamplerMetaFile) },
        };

        /// <summary>
        /// Reads a meta file; its type follows from the file extension.
        /// </summary>
        public static IAssetMetaFile ReadAsset(ContentFile file)
        {
            var type = MetaFileTypes[file.Extension];
            using (var stream = file.OpenReader())
            {
                return (IAssetMetaFile)SerializerYaml.GetSerializer(type).Deserialize(stream);
            }
        }

        /// <summary>
        /// Writes the meta file "{name}{ExtensionMetafile}" in the directory, replacing its
        /// content when it exists.
        /// </summary>
        public static ContentFile WriteAsset(IAssetMetaFile asset, string name, ContentDirectory directory)
        {
            var fileName = name + asset.ExtensionMetafile;
            var file = directory.FindFileByName(fileName);
            using (Stream stream = file != null ? file.OpenWrite() : directory.CreateContentFile(fileName, out file))
            {
                SerializerYaml.GetSerializer(asset.GetType()).Serialize(stream, asset);
            }

            return file;
        }

        /// <summary>
        /// One item per meta file found directly in the asset's source directory; directory assets
        /// among them load their own items in turn.
        /// </summary>
        public static List<AssetItem> ExtractAssetItems(IAssetWithDirectory directory)
        {
            return directory.SourceDirectory.FindFilesByExtension(MetaFileTypes.Keys)
                .Select(file => new AssetItem(file, directory, null))
                .ToList();
        }

        /// <summary>
        /// Reads every asset of a content directory under a root directory asset.
        /// </summary>
        public static DirectoryMetaFile ExtractAssets(ContentDirectory contentDirectory)
        {
            var root = new DirectoryMetaFile(contentDirectory)
            {
                Name = contentDirectory.Name,
            };
            root.Assets.AddRange(ExtractAssetItems(root));
            return root;
        }
    }
}
