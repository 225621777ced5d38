/*
 * Holds frame buffer metadata: the constructor that takes a FrameBuffer records each color target
 * and the optional depth target as TextureSlice values (texture id, first slice, mip slice) in
 * FrameBufferInfo, which FrameBufferExporter exports.
 */
using Evergine.Framework.Assets;
using Evergine.Framework.Assets.AssetParts;
using Evergine.Common.Graphics;

namespace Evergine.Assets.Exporters
{
    public class FrameBufferMetaFile : AssetMetafile<FrameBufferProfile, FrameBufferExporter>
    {
        public static readonly string Extension = ".wefb";

        /// <inheritdoc/>
        public override string ExtensionMetafile { get; } = Extension;

        /// <summary>
        /// Remains null when the parameterless constructor is used.
        /// </summary>
        public FrameBufferInfoPart FrameBufferInfo;

        /// <summary>
        /// Initializes a new instance of the <see cref="FrameBufferMetaFile"/> class.
        /// </summary>
        /// <param name="frameBuffer">Frame buffer.</param>
        public FrameBufferMetaFile(FrameBuffer frameBuffer)
            : base(new FrameBufferProfile())
        {
            this.FrameBufferInfo = new FrameBufferInfoPart();

            var colortargets = frameBuffer.ColorTargets;
            // One slot per color target, filled in the same order, so index i here matches
            // ColorTargets[i].
            this.FrameBufferInfo.ColorTextures = new TextureSlice[colortargets.Length];
            for(int i= 0; i < colortargets.Length; i++)
            {
                var textureId = frameBuffer.ColorTargets[i].Texture.Id;
                var firstSlice = frameBuffer.ColorTargets[i].FirstSlice;
                var mipSlice = frameBuffer.ColorTargets[i].MipSlice;
                this.FrameBufferInfo.ColorTextures[i] = new TextureSlice(textureId, firstSlice, mipSlice);
            }

            // DepthStencilTarget is nullable; without one, DepthTexture is not set by this
            // constructor.
            if (frameBuffer.DepthStencilTarget != null)
            {
                var depthTarget = frameBuffer.DepthStencilTarget.Value;
                var textureId = depthTarget.Texture.Id;
                var firstSlice = depthTarget.FirstSlice;
                var mipSlice = depthTarget.MipSlice;
                this.FrameBufferInfo.DepthTexture = new TextureSlice(textureId, firstSlice, mipSlice);
            }
        }

        /// <summary>
        /// Sets only the profile; FrameBufferInfo stays null.
        /// </summary>
        public FrameBufferMetaFile()
            : base(new FrameBufferProfile())
        {
        }
    }
}
