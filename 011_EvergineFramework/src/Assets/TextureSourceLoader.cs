/*
 * Turns a TextureSource into a GPU texture. The source supplies a description and data boxes, and
 * the graphics factory creates the texture from them. The data boxes are disposed whether creation
 * succeeds or fails. The source id and an optional sampler are then attached to the result.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Services;
using System;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Texture source loader.
    /// </summary>
    public class TextureSourceLoader : AssetSourceLoadableConverter<TextureSource, Texture>
    {
        private AssetsService assetService;
        private GraphicsContext graphicsContext;

        /// <inheritdoc/>
        public override string ExportedExtension => Importers.EvergineAssetFileExtensions.TextureFileExtension;

        /// <summary>
        /// Initializes a new instance of the <see cref="TextureSourceLoader"/> class.
        /// </summary>
        /// <param name="assetsService">Asset service to load the sampler state.</param>
        /// <param name="graphicsContext">Graphics Context.</param>
        public TextureSourceLoader(AssetsService assetsService, GraphicsContext graphicsContext)
        {
            this.assetService = assetsService;
            this.graphicsContext = graphicsContext;
        }

        /// <inheritdoc/>
        public override Texture Convert(TextureSource source)
        {
            var (description, dataBoxes) = source.GetGpuUploadInfo();
            Texture texture;

            try
            {
                texture = this.graphicsContext.Factory.CreateTexture(dataBoxes, ref description);
            }
            catch (Exception ex)
            {
                // A creation failure is rethrown as an InvalidOperationException naming the source
                // id, with the original exception kept as the inner one.
                throw new InvalidOperationException($"Failed to create texture from source {source.Id}.", ex);
            }
            finally
            {
                // <- Free resources here
                for (var i = 0; i < dataBoxes.Length; i++)
                {
                    // This runs after the catch as well, so the data boxes are released before the
                    // wrapped exception leaves the method.
                    dataBoxes[i].Dispose();
                }
            }

            texture.Id = source.Id;

            var samplerId = source.TextureInfo.SamplerID;
            // Guid.Empty means no sampler was assigned, so the texture keeps whatever sampler the
            // factory gave it.
            if (samplerId != System.Guid.Empty)
            {
                var sampler = this.assetService.Load<SamplerState>(samplerId);
                texture.Sampler = sampler;
            }

            return texture;
        }
    }
}
