/*
 * Builds a FrameBuffer from a FrameBufferSource whose info lists color attachments, plus an
 * optional depth attachment, by texture Guid. Each referenced texture is fetched through the
 * AssetsService and wrapped in a FrameBufferAttachment with its array and mip slice. The
 * attachments are then passed to the graphics factory to create the frame buffer, which takes the
 * source's Id.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetSources;
using Evergine.Framework.Assets.Importers;
using Evergine.Framework.Services;

namespace Evergine.Framework.Assets
{
    public class FrameBufferSourceLoader : AssetSourceLoadableConverter<FrameBufferSource, FrameBuffer>
    {
        private AssetsService assetService;
        private GraphicsContext graphicsContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameBufferSourceLoader" /> class.
        /// </summary>
        /// <param name="assetsService">The assets service.</param>
        /// <param name="graphicsContext">The graphics context.</param>
        public FrameBufferSourceLoader(AssetsService assetsService, GraphicsContext graphicsContext)
        {
            this.assetService = assetsService;
            this.graphicsContext = graphicsContext;
        }

        public override string ExportedExtension => EvergineAssetFileExtensions.FrameBufferFileExtension;

        public override FrameBuffer Convert(FrameBufferSource source)
        {
            var colors = source.FrameBufferInfo.ColorTextures;
            // There is one attachment per color entry, in the same order; an empty ColorTextures
            // array yields an empty attachment array.
            FrameBufferAttachment[] colorTextures = new FrameBufferAttachment[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                var color = colors[i];

                var guid = color.TextureID;
                var arraySlice = color.ArraySlice;
                var mipSlice = color.MipSlice;
                // Textures are resolved through the asset service by Guid, so this frame buffer
                // can only be built once those texture assets can be loaded; any exception from
                // the load is not caught here and propagates out of Convert.
                var texture = this.assetService.Load<Texture>(guid);

                // The attachment's array size is taken from the loaded texture's description,
                // while the array and mip slice indices come from the stored info.
                colorTextures[i] = new FrameBufferAttachment(
                                            texture,
                                            arraySlice,
                                            texture.Description.ArraySize,
                                            null,
                                            0,
                                            mipSlice);
            }

            var depth = source.FrameBufferInfo.DepthTexture;
            // Depth stays null when the info has no depth texture, and that null is passed on to
            // CreateFrameBuffer.
            FrameBufferAttachment? depthTexture = null;
            if (depth != null)
            {
                var guid = depth.TextureID;
                var arraySlice = depth.ArraySlice;
                var mipSlice = depth.MipSlice;
                var texture = this.assetService.Load<Texture>(guid);
                depthTexture = new FrameBufferAttachment(
                                        texture,
                                        arraySlice,
                                        texture.Description.ArraySize,
                                        null,
                                        0,
                                        mipSlice);
            }

            var frameBuffer = graphicsContext.Factory.CreateFrameBuffer(
                                        depthTexture,
                                        colorTextures,
                                        true,
                                        false);
            frameBuffer.Id = source.Id;
            return frameBuffer;
        }
    }
}
