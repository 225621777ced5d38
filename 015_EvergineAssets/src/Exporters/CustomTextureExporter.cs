using Evergine.Framework.Assets;
using Evergine.Framework.Assets.Importers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Exporter class for <see cref="CustomTextureMetaFile"/>
    /// </summary>
    public class CustomTextureExporter : AssetExporter<CustomTextureMetaFile, CustomTextureProfile>
    {
        /// <summary>
        /// Gets the file extension.
        /// </summary>
        /// <value>
        /// The file extension.
        /// </value>
        public override string Extension => EvergineAssetFileExtensions.TextureFileExtension;

        /// <summary>
        /// Generates a list of asset parts.
        /// </summary>
        /// <param name="metafile">The metafile.</param>
        /// <param name="profile">The profile.</param>
        /// <param name="exportContext">The export context.</param>
        /// <returns></returns>
        protected override async Task<List<AssetPart>> GenerateAssetParts(CustomTextureMetaFile metafile, CustomTextureProfile profile, ExportContext exportContext)
        {
            // The only part is the profile's TextureInfo; no source file is read. With the
            // parameterless profile constructor, that part is null unless set afterwards.
            List<AssetPart> result = null;
            await Task.Run(() =>
            {
                result = new List<AssetPart>()
                {
                    profile.TextureInfo
                };
            });
            return result;
        }
    }
}
