/*
 * Turns a sampler meta file into a one-part asset. The base exporter then writes the asset header
 * and this part to the packaged file.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Exports the sampler description of a <see cref="SamplerMetaFile"/> as its only part.
    /// </summary>
    public class SamplerExporter : AssetExporter<SamplerMetaFile, SamplerProfile>
    {
        /// <inheritdoc />
        public override string Extension { get; } = EvergineAssetFileExtensions.SamplerFileExtension;

        /// <inheritdoc />
        protected override Task<List<AssetPart>> GenerateAssetParts(SamplerMetaFile metafile, SamplerProfile profile, ExportContext exportContext)
        {
            // The part takes the meta file's Id, which the base exporter also uses for the asset
            // header and the output file name.
            return Task.FromResult(new List<AssetPart> { new SamplerInfoPart { Id = metafile.Id, Description = metafile.Description } });
        }
    }
}
