using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// This interface is used by tools to import custom asset types
    /// </summary>
    public interface IAssetExporter
    {
        /// <summary>
        /// Gets the asset file extension
        /// </summary>
        /// <value>
        /// The file extension
        /// </value>
        string Extension { get; }

        /// <summary>
        /// Where the exported output for the asset goes under this profile and context.
        /// </summary>
        string GetExportFilePath(IAssetMetaFile asset, AssetProfile profile, ExportContext exportContext);

        /// <summary>
        /// Exports the asset with the given profile settings.
        /// </summary>
        Task<ExportResult> BaseExport(IAssetMetaFile asset, AssetProfile profile, ExportContext exportContext);
    }
}
