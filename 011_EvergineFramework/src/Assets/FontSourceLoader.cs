/*
 * Builds a Font from a FontSource. It expands the atlas from three bytes per pixel into a
 * four-byte-per-pixel RGBA buffer, uploads that buffer through the graphics context's factory as a
 * single-mip 2D shader-resource texture, and pairs the texture with the source's atlas data and
 * Id.
 */
using System;
using System.Runtime.InteropServices;
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;

namespace Evergine.Framework.Assets
{
    public class FontSourceLoader : AssetSourceLoadableConverter<FontSource, Font>
    {
        private GraphicsContext graphicsContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="FontSourceLoader" /> class.
        /// </summary>
        /// <param name="graphicsContext">The graphics context.</param>
        public FontSourceLoader(GraphicsContext graphicsContext)
        {
            this.graphicsContext = graphicsContext;
        }

        public override string ExportedExtension => Assets.Importers.EvergineAssetFileExtensions.FontFileExtension;

        public override Font Convert(FontSource source)
        {
            var width = (uint)source.FontData.AtlasData.atlas.width;
            var height = (uint)source.FontData.AtlasData.atlas.height;

            var textureDescription = new TextureDescription()
            {
                Type = TextureType.Texture2D,
                Width = width,
                Height = height,
                Depth = 1,
                ArraySize = 1,
                Usage = ResourceUsage.Default,
                CpuAccess = ResourceCpuAccess.None,
                Flags = TextureFlags.ShaderResource,
                Format = PixelFormat.R8G8B8A8_UNorm,
                MipLevels = 1,
                SampleCount = TextureSampleCount.None
            };

            byte[] data = source.FontData.AtlasTexture;
            // The target buffer is sized from the atlas width and height, not from data.Length; a
            // 2x2 atlas gives 12 input bytes and 16 output bytes.
            byte[] rgbaData = new byte[width * height * 4];
            int j = 0;

            for (int i = 0; i < data.Length;)
            {
                rgbaData[j] = data[i];
                rgbaData[j + 1] = data[i + 1];
                rgbaData[j + 2] = data[i + 2];
                // The input has only three channels per pixel, so the fourth byte of every pixel
                // is written as 1 rather than copied.
                rgbaData[j + 3] = 1;

                i += 3;
                j += 4;
            }

            // Each RGBA pixel takes four bytes, so for the 2x2 example rowPitch is 8 and
            // slicePitch is 16.
            var rowPitch = width * 4;
            var slicePitch = rowPitch * height;

            // The array is pinned so the address handed to the DataBox cannot move during
            // CreateTexture; the handle is released as soon as that call returns.
            var rgbaHandler = GCHandle.Alloc(rgbaData, GCHandleType.Pinned);

            var pdata = Marshal.UnsafeAddrOfPinnedArrayElement(rgbaData, 0);
            DataBox[] boxes = new DataBox[]
            {
                new DataBox(pdata, rowPitch, slicePitch),
            };

            var texture = this.graphicsContext.Factory.CreateTexture(boxes, ref textureDescription);
            rgbaHandler.Free();

            return new Font()
            {
                AtlasData = source.FontData.AtlasData,
                AtlasTexture = texture,
                Id = source.Id
            };
        }
    }
}
