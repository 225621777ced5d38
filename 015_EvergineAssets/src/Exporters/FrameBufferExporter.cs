/*
 * Exports a frame buffer asset as one part, the FrameBufferInfoPart already built by the metafile.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.Importers;

namespace Evergine.Assets.Exporters
{
    /// <summary>
    /// Frame buffer profile exporter
    /// </summary>    
    public class FrameBufferExporter : AssetExporter<FrameBufferMetaFile, FrameBufferProfile>
    {
        /// <summary>
        /// Uses the platform's frame buffer extension.
        /// </summary>
        public override string Extension { get; } = EvergineAssetFileExtensions.FrameBufferFileExtension;

        protected override async Task<List<AssetPart>> GenerateAssetParts(FrameBufferMetaFile metafile, FrameBufferProfile profile, ExportContext exportContext)
        {
            List<AssetPart> resultParts = null;

            await Task.Run(() =>
            {
                // The part object is passed on as is; Task.Run only moves this assignment to a
                // pool thread.
                resultParts = new List<AssetPart> { metafile.FrameBufferInfo };
            });

            return resultParts;
        }
    }
}
