/*
 * Exports a post-processing graph as a single part, the PostProcessingGraphInfo held by the
 * metafile.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Post processing graph exporter.
    /// </summary>
    public class PostProcessingGraphExporter : AssetExporter<PostProcessingGraphMetaFile, PostProcessingGraphProfile>
    {
        /// <summary>
        /// Uses the platform's post-processing graph extension.
        /// </summary>
        public override string Extension { get; } = EvergineAssetFileExtensions.PostProcessingGraphFileExtension;

        protected override async Task<List<AssetPart>> GenerateAssetParts(PostProcessingGraphMetaFile metafile, PostProcessingGraphProfile profile, ExportContext exportContext)
        {
            var result = new List<AssetPart> { metafile.PostProcessingGraphInfo };
            // Task.Delay(0) returns an already completed task, so execution continues without
            // waiting and the list built above is returned.
            await Task.Delay(0);
            return result;
        }
    }
}
