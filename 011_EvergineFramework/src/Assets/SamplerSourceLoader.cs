using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Graphics;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// SamplerState source loader.
    /// </summary>
    /// <seealso cref="AssetSourceLoadableConverter{SamplerSource, SamplerState}" />
    public class SamplerSourceLoader : AssetSourceLoadableConverter<SamplerSource, SamplerState>
    {
        private GraphicsContext graphicsContext;

        /// <inheritdoc/>
        public override string ExportedExtension => Importers.EvergineAssetFileExtensions.SamplerFileExtension;

        /// <summary>
        /// Initializes a new instance of the <see cref="SamplerSourceLoader"/> class.
        /// </summary>
        /// <param name="graphicsContext">Graphics Context.</param>
        public SamplerSourceLoader(GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
        }

        /// <inheritdoc/>
        public override SamplerState Convert(SamplerSource source)
        {
            // The sampler is created on the GPU straight from the stored description; the Id is
            // set afterwards so asset lookups can match it.
            var sampler = this.graphicsContext.Factory.CreateSamplerState(ref source.SamplerInfo.Description);
            sampler.Id = source.Id;
            return sampler;
        }
    }
}
