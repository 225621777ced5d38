using Evergine.Assets.Contents;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Base of the exporters that write a packaged asset: a header listing the part types, then
    /// every part in the order GenerateAssetParts returns them.
    /// </summary>
    /// <typeparam name="TAsset">The type of the asset.</typeparam>
    /// <typeparam name="TProfile">The type of the profile.</typeparam>
    public abstract class AssetExporter<TAsset, TProfile> : BaseAssetExporter<TAsset, TProfile>
        where TAsset : IAssetMetaFile
        where TProfile : AssetProfile
    {
        /// <summary>
        /// Builds the parts of the packaged asset; null means the export failed.
        /// </summary>
        protected abstract Task<List<AssetPart>> GenerateAssetParts(TAsset asset, TProfile profile, ExportContext exportContext);

        /// <summary>
        /// The packaged asset is named by the asset id, e.g. "Output/{id}.wepmt", so it can be
        /// found from the id alone.
        /// </summary>
        public override string GetExportFilePath(TAsset asset, TProfile profile, ExportContext exportContext)
        {
            if (profile.ExcludeAsset)
            {
                return null;
            }

            return Path.GetFullPath(Path.Combine(exportContext.Output.FullPath, asset.Id + this.Extension));
        }

        /// <inheritdoc />
        protected override async Task<ExportResult> ExportOutputFile(TAsset asset, TProfile profile, ExportContext exportContext)
        {
            var parts = await this.GenerateAssetParts(asset, profile, exportContext);
            if (parts == null)
            {
                return new ExportResult(false, null);
            }

            var header = new AssetHeader(asset.Id)
            {
                IsCompressed = false,
            };
            header.UpdateParts(parts);

            var path = this.GetExportFilePath(asset, profile, exportContext);
            using (var stream = File.Create(path))
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                header.Write(writer);
                foreach (var part in parts)
                {
                    part.Write(writer);
                }
            }

            var outputFile = new ContentFile(Path.GetFileName(path), exportContext.Output);
            return new ExportResult(true, outputFile, parts);
        }
    }
}
