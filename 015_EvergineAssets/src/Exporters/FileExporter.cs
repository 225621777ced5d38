/*
 * Exports an asset by copying it unchanged into the output directory, keeping its path relative to
 * its content directory. A single-source asset is copied as one file. A directory asset has its
 * subdirectory created, and each contained asset is exported recursively through the same method.
 * GetExportFilePath computes the destination by the same rules and returns null for excluded
 * assets or assets of neither kind.
 */
using Evergine.Assets.Contents;
using Evergine.Common;
using Evergine.Framework.Assets;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    public class FileExporter : BaseAssetExporter<IAssetMetaFile, AssetProfile>
    {
        /// <inheritdoc />
        public override string Extension => null;

        /// <inheritdoc />
        public override string GetExportFilePath(IAssetMetaFile asset, AssetProfile profile, ExportContext exportContext)
        {
            // Excluded assets get no output path.
            if (profile.ExcludeAsset)
            {
                return null;
            }

            if (asset is IAssetWithSource assetWithSource)
            {
                // Output root, then the source's relative parent directory, then the file name.
                return Path.GetFullPath(Path.Combine(exportContext.Output.FullPath, assetWithSource.SourceFile.ParentDirectory.RelativePath, assetWithSource.SourceFile.Name));
            }

            if (asset is IAssetWithDirectory assetWithDirectory)
            {
                return Path.GetFullPath(Path.Combine(exportContext.Output.FullPath, assetWithDirectory.SourceDirectory.RelativePath, assetWithDirectory.Name));
            }

            return null;
        }

        /// <inheritdoc />
        protected override async Task<ExportResult> ExportOutputFile(IAssetMetaFile asset, AssetProfile profile, ExportContext exportContext)
        {
            if (asset is IAssetWithSource assetWithSource)
            {
                var targetDir = exportContext.Output.CreateSubDirectory(assetWithSource.SourceFile.ParentDirectory.RelativePath);
                var outputFile = await assetWithSource.SourceFile.CopyTo(targetDir);
                return new ExportResult(true, outputFile);
            }
            else if (asset is IAssetWithDirectory fileMetaWithDirectory)
            {
                var directory = exportContext.Output.CreateSubDirectory(fileMetaWithDirectory.SourceDirectory.RelativePath);

                foreach (var item in fileMetaWithDirectory.Assets)
                {
                    // Children share this profile and context; the directory result is built after
                    // all of them finish.
                    await this.ExportOutputFile(item.Asset, profile, exportContext);
                }

                return new ExportResult(true, directory);
            }

            // An asset with neither a source file nor a directory reports failure with no output
            // element.
            return new ExportResult(false, null);
        }
    }
}
