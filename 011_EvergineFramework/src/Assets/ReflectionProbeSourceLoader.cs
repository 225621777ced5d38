/*
 * Creates a ReflectionProbe from its source by copying the id and the IBLIrradianceSH data. It
 * then builds the irradiance and radiance GPU textures from their info and data parts. Each
 * texture is built only when both of its parts are present, and both share the linear clamp
 * sampler loaded from the assets service. Texture creation releases the CPU-side data boxes
 * whether or not the GPU upload succeeds.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Graphics;
using Evergine.Framework.Services;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// ReflectionProbe source loader.
    /// </summary>
    public class ReflectionProbeSourceLoader : AssetSourceLoadableConverter<ReflectionProbeSource, ReflectionProbe>
    {
        private readonly AssetsService assetService;
        private GraphicsContext graphicsContext;

        /// <inheritdoc/>
        public override string ExportedExtension => Importers.EvergineAssetFileExtensions.ReflectionProbeFileExtension;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReflectionProbeSourceLoader" /> class.
        /// </summary>
        /// <param name="assetsService">AssetsService object.</param>
        /// <param name="graphicsContext">Graphics Context.</param>
        public ReflectionProbeSourceLoader(AssetsService assetsService, GraphicsContext graphicsContext)
        {
            this.assetService = assetsService;
            this.graphicsContext = graphicsContext;
        }

        /// <inheritdoc/>
        public override ReflectionProbe Convert(ReflectionProbeSource source)
        {
            var reflectionProbe = new ReflectionProbe()
            {
                Id = source.Id,
                IBLIrradianceSH = source.ReflectionProbeInfo.IBLIrradianceSH,
            };

            // The sampler is loaded once and shared by both textures; it is loaded even when
            // neither texture ends up being built.
            var linearClampSampler = this.assetService.Load<SamplerState>(DefaultResourcesIDs.LinearClampSamplerID);
            // Both the info and the data part must be non-null; otherwise that texture property is
            // left unset on the probe.
            if (source.IrradianceTextureInfo != null && source.IrradianceTextureData != null)
            {
                reflectionProbe.IBLIrradianceTexture = ConvertTexture(source.IrradianceTextureInfo, source.IrradianceTextureData, linearClampSampler);
            }

            if (source.RadianceTextureInfo != null && source.RadianceTextureData != null)
            {
                reflectionProbe.IBLRadianceTexture = ConvertTexture(source.RadianceTextureInfo, source.RadianceTextureData, linearClampSampler);
            }

            return reflectionProbe;
        }

        private Texture ConvertTexture(TextureInfoPart textureInfo, TextureDataPart textureData, SamplerState samplerState)
        {
            Texture texture;
            var dataBoxes = TextureSource.GetDataBoxes(textureInfo, textureData);

            try
            {
                texture = this.graphicsContext.Factory.CreateTexture(dataBoxes, ref textureInfo.Description);
            }
            finally
            {
                // <- Free resources here
                for (var i = 0; i < dataBoxes.Length; i++)
                {
                    // Disposal sits in finally, so the data boxes are released even when
                    // CreateTexture throws. The exception still propagates and no texture is
                    // returned.
                    dataBoxes[i].Dispose();
                }
            }

            // The sampler is attached only after the texture exists, and the same instance is used
            // for irradiance and radiance.
            texture.Sampler = samplerState;

            return texture;
        }
    }
}
