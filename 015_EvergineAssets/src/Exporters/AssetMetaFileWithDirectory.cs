using Evergine.Assets.Contents;
using Evergine.Common.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// An <see cref="IAssetMetaFile"/> with an assigned source directory.
    /// </summary>
    /// <typeparam name="TProfile">The type of the profile.</typeparam>
    /// <typeparam name="TExporter">The type of the exporter.</typeparam>
    /// <seealso cref="AssetMetafile{TProfile, TExporter}" />
    /// <seealso cref="IAssetWithDirectory" />
    public abstract class AssetMetaFileWithDirectory<TProfile, TExporter> : AssetMetafile<TProfile, TExporter>, IAssetWithDirectory
        where TProfile : AssetProfile
        where TExporter : IAssetExporter
    {
        /// <summary>
        /// Gets the source directory name.
        /// </summary>
        /// <value>
        /// The source directory name.
        /// </value>
        [IgnoreEvergine]
        public virtual string SourceDirectoryName => this.Name;

        /// <summary>
        /// Gets or sets the source directory.
        /// </summary>
        /// <value>
        /// The source directory.
        /// </value>
        [IgnoreEvergine]
        public ContentDirectory SourceDirectory { get; set; }

        /// <summary>
        /// Gets the assets in this element.
        /// </summary>
        /// <value>
        /// The assets.
        /// </value>
        public List<AssetItem> Assets { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetMetaFileWithDirectory{TProfile, TExporter}" /> class.
        /// </summary>
        /// <param name="assetDirectory">The asset directory.</param>
        /// <param name="defaultProfile">The default profile.</param>
        public AssetMetaFileWithDirectory(ContentDirectory assetDirectory, TProfile defaultProfile)
            : base(defaultProfile)
        {
            // A null directory is allowed (DirectoryMetaFile() passes one);
            // ChecksDirectoryIntegrity resolves it later.
            this.SourceDirectory = assetDirectory;
            this.Assets = new List<AssetItem>();
        }

        /// <summary>
        /// Finds the asset item.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public AssetItem FindAssetItem(string name)
        {
            // Matches by name only, across all types; returns the first match or null.
            return this.Assets.Where(a => a.Name == name).FirstOrDefault();
        }

        /// <summary>
        /// Finds the asset item.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="name">The name.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        public AssetItem FindAssetItem<T>(string name, bool recursive = false)
            where T : IAssetMetaFile
        {
            return this.FindAssetItem(name, typeof(T), recursive);
        }

        /// <summary>
        /// Finds the asset item.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <param name="name">The name.</param>
        /// <param name="recursive">if set to <c>true</c> [recursive].</param>
        /// <returns></returns>
        public AssetItem FindAssetItem(string name, Type type, bool recursive)
        {
            // Type is compared exactly, so assets of a subclass of the requested type do not
            // match.
            var result = this.Assets
                .Where(a => a.Type == type && a.Name == name)
                .FirstOrDefault();

            // The recursion descends only into DirectoryMetaFile children, depth first, and stops
            // at the first match.
            if (recursive && result == null)
            {
                var directories = this.FindAssetItems<DirectoryMetaFile>();
                foreach (var directory in directories)
                {
                    // FindAssetItems matched the exact type DirectoryMetaFile, so this cast cannot
                    // give null.
                    result = (directory.Asset as DirectoryMetaFile).FindAssetItem(name, type, recursive);
                    if (result != null)
                    {
                        break;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Enumerates all assets.
        /// </summary>
        /// <returns></returns>
        public virtual IEnumerable<AssetItem> EnumerateAllAssets()
        {
            // The base returns nothing; DirectoryMetaFile overrides this to walk its tree.
            return Enumerable.Empty<AssetItem>();
        }

        /// <summary>
        /// Finds the asset items.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<AssetItem> FindAssetItems<T>()
            where T : IAssetMetaFile
        {
            return this.FindAssetItems(typeof(T));
        }

        /// <summary>
        /// Finds all asset items.
        /// </summary>
        /// <param name="type">The type.</param>
        /// <returns></returns>
        public List<AssetItem> FindAssetItems(Type type)
        {
            return this.Assets.Where(a => a.Type == type).ToList();
        }

        /// <summary>
        /// Adds a new asset item to this directory asset.
        /// </summary>
        /// <param name="assetItem">The asset item.</param>
        public void AddAssetItem(AssetItem assetItem)
        {
            // No duplicate check; the same item can be added twice.
            this.Assets.Add(assetItem);
        }

        /// <summary>
        /// Checks the integrity of the the directory.
        /// </summary>
        /// <param name="parentDirectory">The parent directory.</param>
        /// <returns></returns>
        public virtual bool ChecksDirectoryIntegrity(ContentDirectory parentDirectory)
        {
            bool valid = true;
            // A null parent is invalid. A SourceDirectory that is already set is kept as is; only
            // a missing one is looked up in the parent by SourceDirectoryName.
            if (parentDirectory == null)
            {
                valid = false;
            }
            else if (this.SourceDirectory == null)
            {
                var name = this.SourceDirectoryName;
                this.SourceDirectory = parentDirectory.FindDirectoryByName(name);
                valid = this.SourceDirectory != null;
            }

            return valid;
        }
    }
}
