using Evergine.Assets.Contents;
using Evergine.Framework.Assets;
using System;
using System.IO;
using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Base class to export assets
    /// </summary>
    /// <typeparam name="TAsset">The type of the asset.</typeparam>
    /// <typeparam name="TProfile">The type of the profile.</typeparam>
    /// <seealso cref="IAssetExporter" />
    public abstract class BaseAssetExporter<TAsset, TProfile> : IAssetExporter
        where TAsset : IAssetMetaFile
        where TProfile : AssetProfile
    {
        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <value>
        /// The file extension.
        /// </value>
        public abstract string Extension { get; }

        /// <summary>
        /// Gets the export file path for an asset.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="profile">The export profile.</param>
        /// <param name="exportContext">The export context.</param>
        /// <returns></returns>
        public abstract string GetExportFilePath(TAsset asset, TProfile profile, ExportContext exportContext);

        /// <summary>
        /// Export asset data to a <see cref="Stream" />
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="profile">The profile.</param>
        /// <param name="exportContext">The export context.</param>
        /// <returns></returns>
        protected abstract Task<ExportResult> ExportOutputFile(TAsset asset, TProfile profile, ExportContext exportContext);

        /// <summary>
        /// Export asset
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="profile">The profile.</param>
        /// <param name="exportContext">The export context.</param>
        /// <returns></returns>
        public async Task<ExportResult> BaseExport(TAsset asset, TProfile profile, ExportContext exportContext)
        {
            // Starts as a failure, so any path that does not assign a result reports failure.
            ExportResult result = new ExportResult(false);
            IAssetSource source = null;
            try
            {
                // Excluded assets count as succeeded, with no import and no output.
                if (profile.ExcludeAsset)
                {
                    return new ExportResult(true);
                }

                // Source data is imported only when a source exists, is not preprocessed and the
                // asset asks for import.
                if (asset is IAssetWithSource withSource && withSource.Source != null && !withSource.Source.IsPreprocessed && withSource.NeedsToImportData)
                {
                    // Recorded only when an import happens, so the finally block frees only data
                    // that this call imported.
                    source = withSource.Source;
                    // The source stream is closed before the output is generated.
                    using (var sourceStream = withSource.SourceFile.OpenReader())
                    {
                        withSource.Source.Importer.ImportData(sourceStream, withSource.Source);
                    }
                }

                result = await this.ExportOutputFile(asset, profile, exportContext);
            }
            catch (Exception ex)
            {
                // Exceptions become a failed result and do not propagate, including one thrown by
                // a null profile.
                result = new ExportResult(ex);
            }
            finally
            {
                // Runs after success, failure and the early return for excluded assets alike.
                source?.Free();
            }

            return result;
        }

        Task<ExportResult> IAssetExporter.BaseExport(IAssetMetaFile asset, AssetProfile profile, ExportContext exportContext)
        {
            // A type mismatch throws here, outside BaseExport's try, so it is not turned into a
            // failed result.
            if (profile is TProfile tProfile && asset is TAsset tAsset)
            {
                return this.BaseExport(tAsset, tProfile, exportContext);
            }
            else
            {
                throw new ArgumentException($"'{nameof(asset)}' and '{nameof(profile)}' must be '{typeof(TAsset).FullName}' and '{typeof(TProfile).FullName}' types.");
            }
        }

        string IAssetExporter.GetExportFilePath(IAssetMetaFile asset, AssetProfile profile, ExportContext exportContext)
        {
            if (profile is TProfile tProfile && asset is TAsset tAsset)
            {
                return this.GetExportFilePath(tAsset, tProfile, exportContext);
            }
            else
            {
                throw new ArgumentException($"'{nameof(asset)}' and '{nameof(profile)}' must be '{typeof(TAsset).FullName}' and '{typeof(TProfile).FullName}' types.");
            }
        }
    }
}
