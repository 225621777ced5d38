using Evergine.Assets.Contents;
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// An asset item which contains the <see cref="IAssetMetaFile"/> and the meta file (<see cref="ContentFile"/>)
    /// </summary>
    public class AssetItem
    {
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name => this.MetaFile.NameWithoutExtension;

        /// <summary>
        /// Gets the Unique Id of the asset.
        /// </summary>
        /// <value>
        /// The identifier.
        /// </value>
        public Guid Id => this.Asset.Id;

        /// <summary>
        /// Allows one export at a time through this item; a second Export call waits until the
        /// first has finished, including its awaited work.
        /// </summary>
        private readonly SemaphoreSlim exportSemaphore = new SemaphoreSlim(1);

        /// <summary>
        /// Gets the meta file.
        /// </summary>
        /// <value>
        /// The meta file.
        /// </value>
        public ContentFile MetaFile { get; private set; }

        /// <summary>
        /// Gets the asset.
        /// </summary>
        /// <value>
        /// The asset.
        /// </value>
        public IAssetMetaFile Asset { get; set; }

        /// <summary>
        /// Gets the parent directory.
        /// </summary>
        /// <value>
        /// The parent directory.
        /// </value>
        public IAssetWithDirectory ParentDirectory { get; private set; }

        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>
        /// The type.
        /// </value>
        public Type Type => this.Asset?.GetType();

        /// <summary>
        /// Initializes a new instance of the <see cref="AssetItem"/> class.
        /// </summary>
        /// <param name="file">The file.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="asset">The asset.</param>
        public AssetItem(ContentFile file, IAssetWithDirectory parent, IAssetMetaFile asset)
        {
            this.MetaFile = file;
            this.ParentDirectory = parent;

            // Only when no asset is passed in is it read from the meta file and its source file
            // located; a passed-in asset skips the source lookup and the timestamp check.
            if (asset == null)
            {
                asset = AssetExporterManager.ReadAsset(file);
                if (asset is IAssetWithSource withSource)
                {
                    var sourceName = file.NameWithoutExtension;
                    // The source file is expected in the same folder, named as the meta file
                    // without its extension.
                    withSource.SourceFile = file.ParentDirectory.FindFileByName(sourceName);

                    // When the source file is missing, the meta file is deleted from disk, but
                    // construction goes on and the item still gets its asset.
                    if (withSource.SourceFile != null)
                    {
                        var source = withSource.Source;

                        // it's possible that source file is created after mount asset?
                        if (source.Importer == null)
                        {
                            // A meta file that carried no importer gets one chosen from the source
                            // file's name.
                            source.Importer = source.GetImporter(withSource.SourceFile.Name);
                        }

                        // Only a source strictly newer than the recorded time triggers a refresh;
                        // equal timestamps do not.
                        if (source.LastModified < withSource.SourceFile.LastModified)
                        {
                            this.RefreshSource();
                        }
                    }
                    else
                    {
                        // Source file can be deleted in Visual studio
                        file.Delete();
                    }
                }
            }

            // The asset's name always follows the meta file name, whatever was stored inside it.
            asset.Name = this.Name;

            if (asset is IAssetWithDirectory withDirectory)
            {
                // This also runs for a passed-in asset. Child items are loaded only when the
                // directory is found; otherwise the meta file is deleted.
                if (withDirectory.ChecksDirectoryIntegrity(file.ParentDirectory))
                {
                    var assetElements = AssetExporterManager.ExtractAssetItems(withDirectory);
                    withDirectory.Assets.AddRange(assetElements);
                }else
                {
                    file.Delete();
                }
            }

            // Asset is set last, so Type is null for the whole of construction.
            this.Asset = asset;
        }

        private void RefreshSource()
        {
        }

        /// <summary>
        /// Sets the name for <see cref="IAssetMetaFile"/>, <see cref="ContentFile"/> and <see cref="IAssetWithSource"/> and <see cref="IAssetWithDirectory"/>.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public bool SetName(string name)
        {
            // Old names are captured before renaming, for the rollback and for re-keying the
            // parent's dictionaries.
            var oldFileName = this.Name;
            var oldMetaFileName = this.MetaFile.Name;

            // The meta file is renamed first; if that fails, nothing else has changed yet.
            if (!this.MetaFile.SetNameWithoutExtension(name))
            {
                return false;
            }

            this.Asset.Name = name;

            // "&=" does not short-circuit, so the directory rename is still attempted after a
            // failed source file rename.
            var fileNameChanged = true;
            var sourceFileRenamed = false;

            if (this.Asset is IAssetWithSource withSource)
            {
                sourceFileRenamed = withSource.SourceFile.SetName(name);
                fileNameChanged &= sourceFileRenamed;
            }

            if (this.Asset is IAssetWithDirectory withDirectory)
            {
                // This runs after the source file rename because SourceDirectoryName can derive
                // from the source file's new name.
                fileNameChanged &= withDirectory.SourceDirectory.SetName(withDirectory.SourceDirectoryName);
            }

            if (!fileNameChanged)
            {
                this.Asset.Name = oldFileName;

                if (sourceFileRenamed)
                {
                    ((IAssetWithSource)this.Asset).SourceFile.SetName(oldFileName);
                }

                // If the old meta file name cannot be restored, this throws instead of returning
                // false.
                if (!this.MetaFile.SetNameWithoutExtension(oldFileName))
                {
                    throw new Exception("Couldnt restore asset name after failure");
                }

                return false;
            }

            // Change item in parent sourceDirectory
            if (this.ParentDirectory.SourceDirectory.Files.TryRemove(oldMetaFileName, out var metaFile))
            {
                this.ParentDirectory.SourceDirectory.Files[this.MetaFile.Name] = metaFile;
            }

            if (this.ParentDirectory.SourceDirectory.SubDirectories.TryRemove(oldFileName, out var directory))
            {
                this.ParentDirectory.SourceDirectory.SubDirectories[name] = directory;
            }

            return true;
        }

        /// <summary>
        /// Saves this instance.
        /// </summary>
        /// <returns></returns>
        public async Task Save()
        {
            // MetaFile is replaced by the file WriteAsset returns, not updated in place.
            this.MetaFile = await Task.Run(() => AssetExporterManager.WriteAsset(this.Asset, this.Name, this.ParentDirectory.SourceDirectory));
        }

        /// <summary>
        /// Deletes this instance.
        /// </summary>
        /// <returns></returns>
        public async Task Delete()
        {
            await Task.Run(() =>
            {
                // The item leaves the parent's list before any file is deleted, so it stays
                // removed even if a deletion throws.
                this.ParentDirectory.Assets.Remove(this);

                this.MetaFile.Delete();

                if (this.Asset is IAssetWithDirectory withDirectory)
                {
                    withDirectory.SourceDirectory.Delete();
                }

                if (this.Asset is IAssetWithSource withSource)
                {
                    withSource.SourceFile.Delete();
                }
            });
        }

        /// <summary>
        /// Exports the specified export context.
        /// </summary>
        /// <param name="exportContext">The export context.</param>
        /// <returns></returns>
        public async Task<ExportResult> Export(ExportContext exportContext)
        {
            await this.exportSemaphore.WaitAsync();
            try
            {
                // Awaiting inside the try holds the semaphore until the export has completed, not
                // just until it has started.
                return
                    await
                        this.Asset.Export(exportContext);
            }
            finally
            {
                this.exportSemaphore.Release();
            }
        }
    }
}
