using Evergine.Assets.Contents;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Exporter class for <see cref="DirectoryMetaFile"/>
    /// </summary>
    public class DirectoryExporter : BaseAssetExporter<DirectoryMetaFile, DirectoryProfile>
    {
        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <value>
        /// The file extension.
        /// </value>
        public override string Extension => null;

        /// <summary>
        /// Gets the export file path for an asset.
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="profile">The export profile.</param>
        /// <param name="exportContext">The export context.</param>
        /// <returns></returns>
        public override string GetExportFilePath(DirectoryMetaFile asset, DirectoryProfile profile, ExportContext exportContext)
        {
            // A directory writes no file of its own, so there is no path.
            return null;
        }

        /// <summary>
        /// Export the asset
        /// </summary>
        /// <param name="asset">The asset.</param>
        /// <param name="profile">The profile.</param>
        /// <param name="exportContext">The export context.</param>
        /// <returns></returns>
        protected override async Task<ExportResult> ExportOutputFile(DirectoryMetaFile asset, DirectoryProfile profile, ExportContext exportContext)
        {
            // Children export concurrently. Each child goes through its own semaphore, and nested
            // directories recurse.
            var results = await Task.WhenAll(asset.Assets.Select(a => a.Export(exportContext)).ToArray());

            // Succeeds only if every child succeeded. An empty directory succeeds, since All over
            // nothing is true.
            return new ExportResult(results.All(r => r.Succeded), exportContext.Output);
        }
    }
}
