/*
 * Maps a RenderLayerSource into a RenderLayerDescription by copying the render state, order and
 * sort mode from its info part, plus the source id. No services or GPU objects are needed, so the
 * constructor takes no arguments.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// RenderTarget source loader.
    /// </summary>
    public class RenderLayerSourceLoader : AssetSourceLoadableConverter<RenderLayerSource, RenderLayerDescription>
    {
        /// <inheritdoc/>
        public override string ExportedExtension => Importers.EvergineAssetFileExtensions.RenderLayerFileExtension;
        /// <summary>
        /// Initializes a new instance of the <see cref="RenderLayerSourceLoader"/> class.
        /// </summary>
        public RenderLayerSourceLoader()
        {
        }

        /// <inheritdoc/>
        public override RenderLayerDescription Convert(RenderLayerSource source)
        {
            // This is a plain copy of values; nothing is loaded or created on the graphics device.
            return new RenderLayerDescription()
            {
                RenderState = source.RenderLayerInfo.RenderState,
                Order = source.RenderLayerInfo.Order,
                SortMode = source.RenderLayerInfo.SortMode,
                Id = source.Id
            };
        }
    }
}
