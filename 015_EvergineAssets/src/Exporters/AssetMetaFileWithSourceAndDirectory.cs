using Evergine.Assets.Contents;
using Evergine.Common.Attributes;
using Evergine.Framework.Assets;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// An <see cref="IAssetMetaFile"/> targeted from a source and source directory.
    /// </summary>
    /// <typeparam name="TSource">The type of the source.</typeparam>
    /// <typeparam name="TProfile">The type of the profile.</typeparam>
    /// <typeparam name="TExporter">The type of the exporter.</typeparam>
    /// <seealso cref="AssetMetafile{TProfile, TExporter}" />
    /// <seealso cref="IAssetWithSource" />
    /// <seealso cref="IAssetWithDirectory" />
    public abstract class AssetMetaFileWithSourceAndDirectory<TSource, TProfile, TExporter> : AssetMetafile<TProfile, TExporter>, IAssetWithSource, IAssetWithDirectory
        where TSource : AssetSource
        where TProfile : AssetProfile
        where TExporter : IAssetExporter
    {
        /// <summary>
        /// Gets the source directory.
        /// </summary>
        /// <value>
        /// The source directory.
        /// </value>
        [IgnoreEvergine]
        public virtual string SourceDirectoryName => this.SourceFile == null ? this.Name : this.SourceFile.NameWithoutExtension;

        /// <summary>
        /// Gets the resource.
        /// </summary>
        /// <value>
        /// The resource.
        /// </value>
        public TSource Source { get; set; }

        /// <summary>
        /// Gets or sets the source file.
        /// </summary>
        /// <value>
        /// The source file.
        /// </value>
        [IgnoreEvergine]
        public ContentFile SourceFile { get; set; }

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
        /// Gets a value indicating whether this MetaFile needs to import the source data in Export process or not.
        /// Default behavior is True, it should import the data always. Exporters such as meshes or shaders
        /// have a raw export which doesn't import source data and exports the original data (potentially improved by the exporter)
        /// </summary>
        public virtual bool NeedsToImportData => true;

        /// <summary>
        /// Through the interface, only a TSource is accepted; null also throws, since "null is
        /// TSource" is false.
        /// </summary>
        [IgnoreEvergine]
        IAssetSource IAssetWithSource.Source
        {
            get => this.Source;
            set
            {
                if (value is TSource source)
                {
                    this.Source = source;
                }
                else
                {
                    throw new InvalidCastException($"Asset Resource must be of type '{typeof(TSource).FullName}', instead of '{value?.GetType().FullName}'");
                }
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetMetaFileWithSourceAndDirectory{TSource, TProfile, TExporter}" /> class.
        /// </summary>
        /// <param name="resource">The resource.</param>
        /// <param name="assetDirectory">The asset directory.</param>
        /// <param name="defaultProfile">The default profile.</param>
        public AssetMetaFileWithSourceAndDirectory(TSource resource, ContentDirectory assetDirectory, TProfile defaultProfile)
            : base(defaultProfile)
        {
            // SourceFile is not set here; AssetItem finds it next to the meta file.
            this.Source = resource;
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
            // Returns nothing here, so DirectoryMetaFile.EnumerateAllAssets does not descend into
            // these assets.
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
            // The exact type is required; subclasses are not included.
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
            // A null parent is invalid. An existing SourceDirectory is kept unchecked.
            if (parentDirectory == null)
            {
                valid = false;
            }
            else if (this.SourceDirectory == null)
            {
                // The directory name follows the source file when one is known: a source
                // "terrain.fbx" gives "terrain". Before SourceFile is set, the asset's Name is
                // used instead.
                var name = this.SourceDirectoryName;
                this.SourceDirectory = parentDirectory.FindDirectoryByName(name);
                valid = this.SourceDirectory != null;
            }

            return valid;
        }
    }
}
