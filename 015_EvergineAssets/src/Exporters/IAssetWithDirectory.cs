using Evergine.Assets.Contents;
using System;
using System.Collections.Generic;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// This interface is used by tools to import custom asset types provided by a folder.
    /// </summary>
    public interface IAssetWithDirectory : IAssetMetaFile
    {
        /// <summary>
        /// Gets the name of the source directory.
        /// </summary>
        /// <value>
        /// The name of the source directory.
        /// </value>
        string SourceDirectoryName { get; }

        /// <summary>
        /// Gets or sets the source directory.
        /// </summary>
        /// <value>
        /// The source directory.
        /// </value>
        ContentDirectory SourceDirectory { get; set; }

        /// <summary>
        /// Gets the assets.
        /// </summary>
        /// <value>
        /// The assets.
        /// </value>
        List<AssetItem> Assets { get; }

        /// <summary>
        /// Add an asset instance in the list.
        /// </summary>
        /// <param name="assetItem">AssetItem instance.</param>
        void AddAssetItem(AssetItem assetItem);

        /// <summary>
        /// Find the asset instance by name.
        /// </summary>
        /// <param name="name">AssetItem name.</param>
        AssetItem FindAssetItem(string name);

        /// <summary>
        /// Find all asset instances of generic type.
        /// </summary>
        /// <typeparam name="T">IAssetMetaFile type.</typeparam>
        List<AssetItem> FindAssetItems<T>() where T : IAssetMetaFile;

        /// <summary>
        /// Find all asset instances of Type.
        /// </summary>
        /// <param name="type">IAssetMetaFile type.</param>
        List<AssetItem> FindAssetItems(Type type);

        /// <summary>
        /// Find asset item by name of generic type and recursively (child directories).
        /// </summary>
        /// <typeparam name="T">IAssetMetaFile type.</typeparam>
        /// <param name="name">AssetItem name.</param>
        /// <param name="recursive">True if find recursively.</param>
        AssetItem FindAssetItem<T>(string name, bool recursive = false) where T : IAssetMetaFile;

        /// <summary>
        /// Find asset item by name of Type and recursively (child directories).
        /// </summary>
        /// <param name="name">AssetItem name.</param>
        /// <param name="type">IAssetMetaFile type.</param>
        /// <param name="recursive">True if find recursively.</param>
        AssetItem FindAssetItem(string name, Type type, bool recursive = false);

        /// <summary>
        /// Checks the directory integrity.
        /// </summary>
        /// <param name="parentDirectory">The parent directory.</param>
        bool ChecksDirectoryIntegrity(ContentDirectory parentDirectory);

        /// <summary>
        /// Enumerate all assets.
        /// </summary>
        IEnumerable<AssetItem> EnumerateAllAssets();
    }
}
