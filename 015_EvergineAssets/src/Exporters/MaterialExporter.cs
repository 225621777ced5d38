/*
 * Exports a material asset as one part, the MaterialInfoPart held by the metafile.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Assets.Exporters
{
    public class MaterialExporter : AssetExporter<MaterialMetaFile, MaterialProfile>
    {
        public override string Extension { get; } = EvergineAssetFileExtensions.MaterialFileExtension;

        protected override async Task<List<AssetPart>> GenerateAssetParts(MaterialMetaFile metafile, MaterialProfile profile, ExportContext exportContext)
        {
            List<AssetPart> resultParts = null;

            await Task.Run(() =>
            {
                // The same part object held by the metafile is returned; no copy is made.
                resultParts = new List<AssetPart> { metafile.MaterialInfo };
            });

            return resultParts;
        }
    }
}
