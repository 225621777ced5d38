using Evergine.Assets.Contents;
using Evergine.Common.Attributes;
using System.Collections.Generic;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// A MetaFile to reference a directory in the ContentElement tree.
    /// </summary>
    /// <seealso cref="AssetMetaFileWithDirectory{DirectoryProfile, DirectoryExporter}" />
    public class DirectoryMetaFile : AssetMetaFileWithDirectory<DirectoryProfile, DirectoryExporter>
    {
        /// <summary>
        /// Gets the extension of the metafile
        /// </summary>
        public override string ExtensionMetafile => DirectoryMetaFile.Extension;

        /// <summary>
        /// The .wedir extension
        /// </summary>
        public static readonly string Extension = ".wedir";

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryMetaFile"/> class.
        /// </summary>
        /// <param name="assetDirectory">The asset directory.</param>
        public DirectoryMetaFile(ContentDirectory assetDirectory)
            : base(assetDirectory, new DirectoryProfile())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryMetaFile"/> class.
        /// </summary>
        public DirectoryMetaFile()
            : this(null)
        { }

        /// <summary>
        /// Enumerates all assets.
        /// </summary>
        /// <returns></returns>
        public override IEnumerable<AssetItem> EnumerateAllAssets()
        {
            // Pre-order and lazy: each item is yielded before its contents. Changing Assets while
            // enumerating makes the List enumerator throw.
            foreach (var item in this.Assets)
            {
                yield return item;

                // Base classes with directories return nothing here, so only DirectoryMetaFile
                // children actually add items.
                if (item.Asset is IAssetWithDirectory directory)
                {
                    foreach (var asset in directory.EnumerateAllAssets())
                    {
                        yield return asset;
                    }
                }
            }
        }
    }
}
