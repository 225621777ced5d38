/*
 * Turns a texture asset's stored pixels into a TextureDescription plus an array of DataBox entries
 * ready for GPU upload. Bitmap data, already split per array layer and mip level, is wrapped with
 * row and slice pitches computed from block-rounded sizes and keeps the description stored in the
 * asset. KTX data, held as one byte array, is parsed through the native KTX bindings and, when
 * Basis-compressed, transcoded to a format the current device supports. The resulting Vulkan
 * format is then mapped to an Evergine PixelFormat, and each image is copied into a managed buffer
 * before the native texture is destroyed. Format selection and support checks query the
 * GraphicsContext resolved from the current Application, so the KTX path needs one to exist.
 */
using Evergine.Bindings.KTX;
using Evergine.Common.Attributes;
using Evergine.Common.Graphics;
using Evergine.Framework.Assets.AssetParts;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Assets
{
    /// <summary>
    /// Asset source that pairs a TextureInfoPart (description and data format) with a
    /// TextureDataPart (pixel bytes indexed by array layer and mip level). GetGpuUploadInfo picks
    /// the bitmap or KTX path from TextureInfo.DataFormat.
    /// </summary>
    public class TextureSource : AssetSource
    {
        /// <summary>
        /// Gets or sets the texture information.
        /// </summary>
        public TextureInfoPart TextureInfo { get; set; }

        /// <summary>
        /// Gets or sets the texture data.
        /// </summary>
        [IgnoreEvergine]
        public TextureDataPart TextureData { get; set; }

        /// <summary>
        /// Gets the asset parts.
        /// </summary>
        public override List<AssetPart> AssetParts => new List<AssetPart> { this.TextureInfo, this.TextureData };

        /// <summary>
        /// Get data box for each texture mipmap level and each array layer
        /// </summary>
        /// <param name="textureInfo">Texture Info Part</param>
        /// <param name="textureData">Texture Data Part</param>
        /// <returns>Data box array</returns>
        public static DataBox[] GetDataBoxes(TextureInfoPart textureInfo, TextureDataPart textureData)
        {
            // PixelDataArray is two-dimensional, indexed [array layer, mip level], so dimension 0
            // gives the layer count and dimension 1 the mip count; every layer therefore carries
            // the same number of mips.
            int arrayLevel = textureData.PixelDataArray.GetLength(0);
            int mipMapLevel = textureData.PixelDataArray.GetLength(1);

            (uint blockWidth, uint blockHeight) = textureInfo.Description.Format.GetBlockSize();

            // One box per (layer, mip) pair, stored layer-major as layer * mipCount + mip; with 2
            // layers and 3 mips, layer 1 mip 2 lands at 1 * 3 + 2 = 5.
            DataBox[] dataBoxes = new DataBox[arrayLevel * mipMapLevel];
            for (int i = 0; i < arrayLevel; ++i)
            {
                // Reset at the start of each layer because every layer begins at the full base
                // size, rounded up to whole blocks: width 10 with 4-wide blocks gives (10 + 3) / 4
                // * 4 = 12, while a block width of 1 leaves the width unchanged.
                uint aWidth = (textureInfo.Description.Width + blockWidth - 1) / blockWidth * blockWidth;
                uint aHeight = (textureInfo.Description.Height + blockHeight - 1) / blockHeight * blockHeight;

                for (int j = 0; j < mipMapLevel; ++j)
                {
                    byte[] pixelBytes = textureData.PixelDataArray[i, j];

                    // Calc index of data box
                    int idx = i * mipMapLevel + j;

                    // Row pitch is the byte size of one row of blocks (mip width by one block
                    // height), and slice pitch is the byte size of the whole mip image; both use
                    // the format's own size rule on the block-rounded width.
                    uint rowPitch = textureInfo.Description.Format.GetSizeInBytes(aWidth, blockHeight, 1, 1);
                    uint slicePitch = textureInfo.Description.Format.GetSizeInBytes(aWidth, aHeight, 1, 1);
                    // The stored bytes are passed in with no reformatting here, so their layout
                    // must already match these pitches.
                    dataBoxes[idx] = new DataBox(
                        pixelBytes,
                        rowPitch: rowPitch, // Row memory size
                        slicePitch: slicePitch); // Struct memory size

                    // Each mip halves both sizes with integer division and clamps at 1: starting
                    // from 12x8 the chain is 6x4, 3x2, 1x1, 1x1, so the smallest mips never get a
                    // zero size, which would give zero pitches.
                    aWidth = Math.Max(1, aWidth / 2);
                    aHeight = Math.Max(1, aHeight / 2);
                }
            }

            return dataBoxes;
        }

        /// <summary>
        /// Gets the GPU upload information (a texture description and its data boxes).
        /// Supports both bitmap textures and KTX / KTX2 textures.
        /// </summary>
        /// <returns>A tuple containing the texture description and the data boxes.</returns>
        public (TextureDescription description, DataBox[] dataBoxes) GetGpuUploadInfo()
        {
            // Bitmap data already sits in per-layer, per-mip arrays, so the description stored in
            // TextureInfo is returned unchanged. KTX data carries its own header, so its
            // description is rebuilt from the file instead.
            if (this.TextureInfo.DataFormat == TextureInfoPart.Format.bitmap)
            {
                var dataBoxes = GetDataBoxes(this.TextureInfo, this.TextureData);
                return (this.TextureInfo.Description, dataBoxes);
            }
            else if (this.TextureInfo.DataFormat == TextureInfoPart.Format.KTX)
            {
                // For KTX, the whole file is held in the first element of PixelDataArray. The
                // asset Id is passed only to name the texture in trace messages and exceptions.
                return GetGpuUploadInfo_KTX(this.TextureData.PixelDataArray[0, 0], debugId: this.Id.ToString());
            }

            // Any DataFormat other than bitmap or KTX reaches this throw.
            throw new NotSupportedException($"Texture data format '{this.TextureInfo.DataFormat}' is not supported for GPU upload.");
        }

        /// <summary>
        /// Parses an in-memory KTX or KTX2 file through the native library and returns a
        /// description plus one DataBox per mip, layer and face, each holding its own managed copy
        /// of the image bytes. Throws InvalidOperationException when the library reports an error.
        /// Throws NotSupportedException when the final format has no Evergine mapping or the
        /// current GraphicsContext does not support it.
        /// </summary>
        public unsafe static (TextureDescription description, DataBox[] dataBoxes) GetGpuUploadInfo_KTX(byte[] bytesArray, string debugId = null)
        {
            ktxTexture* tex;
            // The managed array stays pinned for the whole block so the native library can read
            // from its address while creating the texture.
            fixed (byte* bytes = bytesArray)
            {
                // The load-image-data flag makes the library load pixel data at creation, so
                // GetData and GetImageOffset below have a buffer to point into. If creation fails,
                // CheckKtxError throws before the try, so Destroy is never called on a pointer
                // that was never set.
                CheckKtxError(KTX.ktxTexture_CreateFromMemory(bytes, (nuint)bytesArray.Length, (uint)ktxTextureCreateFlagBits.KTX_TEXTURE_CREATE_LOAD_IMAGE_DATA_BIT, &tex));

                try
                {
                    VkFormat vkFormat = KTX.ktxTexture_GetVkFormat(tex);

                    // Transcode if needed
                    if (KTX.ktxTexture_NeedsTranscoding(tex))
                    {
                        // Only KTX2 textures hold Basis Universal data that needs transcoding,
                        // which is why the cast to ktxTexture2 is made inside this branch.
                        var tex2 = (ktxTexture2*)tex;
                        // The target is chosen from what the current graphics device supports, so
                        // the same file can become ASTC on one platform and BC7 on another.
                        var transcodeFormat = GetTranscodeFormat(tex2);
                        var resultTranscode = KTX.ktxTexture2_TranscodeBasis(tex2, transcodeFormat, 0);
                        // Transcoding changes the texture's format in place, so the Vulkan format
                        // is read again. The value read before would describe the Basis data
                        // rather than the transcoded blocks.
                        vkFormat = KTX.ktxTexture_GetVkFormat(tex);
                        CheckKtxError(resultTranscode);
                    }

                    // convert vkFormat into Evergine format
                    var evFormat = VkFormatToEvergineFormat(vkFormat);
                    // Unknown is what VkFormatToEvergineFormat returns for a Vulkan format it has
                    // no mapping for.
                    if (evFormat == PixelFormat.Unknown)
                    {
                        var message = $"The KTX image has format '{vkFormat}', but Evergine does not support this format.";
                        Trace.TraceError(message);
                        throw new NotSupportedException(message);
                    }

                    // A format can exist in Evergine yet be unusable on this device, for instance
                    // a compressed format stored directly in a file that needed no transcoding;
                    // this stops it before any upload is attempted.
                    if (!IsTextureFormatSupported(evFormat))
                    {
                        var message = $"The KTX texture '{debugId}' has format {evFormat}, which is not supported in the current platform.";
                        Trace.TraceError(message);
                        throw new NotSupportedException(message);
                    }

                    (uint blockWidth, uint blockHeight) = evFormat.GetBlockSize();

                    // Arrays and cubemaps are folded into ArraySize as layers times faces: one
                    // cubemap with 6 faces and 1 layer gives 6, and a 2-layer cube array gives 12.
                    // Width and height come from Helpers.NextMult with the block size.
                    var textureDescription = new TextureDescription()
                    {
                        Type = CalcTextureType(tex->isArray != 0, tex->isCubemap != 0, tex->baseDepth),
                        Width = Helpers.NextMult(blockWidth, tex->baseWidth),
                        Height = Helpers.NextMult(blockHeight, tex->baseHeight),
                        Depth = tex->baseDepth,
                        MipLevels = tex->numLevels,
                        ArraySize = tex->numLayers * tex->numFaces,
                        Format = evFormat,
                        Flags = TextureFlags.ShaderResource
                    };

                    // Any difference between the adjusted and base size is reported as a size that
                    // is not a multiple of the block. Loading then continues with the adjusted
                    // description after this warning only.
                    if ((textureDescription.Width != tex->baseWidth) || (textureDescription.Height != tex->baseHeight))
                    {
                        Trace.TraceWarning($"The KTX texture '{debugId}' has size {tex->baseWidth}x{tex->baseHeight}, which is not a multiple of the block size ({blockWidth}x{blockHeight})");
                    }

                    // ArraySize already counts faces, so arrayLayers equals layers times faces,
                    // matching the number of boxes the layer and face loops write per mip.
                    uint mipLevels = textureDescription.MipLevels;
                    uint arrayLayers = textureDescription.ArraySize;
                    uint faces = tex->numFaces;

                    KTX.ktxTexture_GetDataSize(tex);
                    // GetData returns the start of the native image buffer. Each image is read at
                    // an offset into it, and those reads are only valid until Destroy runs in the
                    // finally block.
                    var texData = (nuint)KTX.ktxTexture_GetData(tex);

                    // Fill the texture data into the dataBoxes
                    var dataBoxes = new DataBox[arrayLayers * mipLevels];

                    // Mip sizes start from the block-rounded width and height, not the raw base
                    // size, so the first level's pitches cover whole blocks.
                    uint mipWidth = textureDescription.Width;
                    uint mipHeight = textureDescription.Height;

                    // Levels are the outer loop, but the box index puts the mip level innermost.
                    // The array therefore ends up grouped by layer and face with all mips of one
                    // image adjacent, the same order GetDataBoxes uses.
                    for (uint level = 0; level < mipLevels; level++)
                    {
                        // Pitches depend only on the mip level, so they are computed once per
                        // level and shared by every layer and face at that level.
                        var rowPitch = evFormat.GetSizeInBytes(mipWidth, blockHeight, 1, 1);
                        var slicePitch = evFormat.GetSizeInBytes(mipWidth, mipHeight, 1, 1);

                        // This loops over the native layer count, not arrayLayers, because faces
                        // get their own inner loop.
                        for (uint layer = 0; layer < tex->numLayers; layer++)
                        {
                            for (uint face = 0; face < faces; face++)
                            {
                                // Get image offset
                                var index = layer * faces + face;
                                // Example with 3 mips and 6 faces: layer 0, face 2, level 1 gives
                                // (0 * 6 + 2) * 3 + 1 = 7.
                                index = index * mipLevels + level;

                                nuint offset_o = 0;
                                // The library fills offset_o by reference with where this level,
                                // layer and face starts inside the buffer returned by GetData.
                                KTX.ktxTexture_GetImageOffset(tex, level, layer, face, ref offset_o);

                                nuint imagePointer = texData + offset_o;
                                // GetImageSize takes only the level, so every layer and face at
                                // one level is copied with the same length.
                                var imageLength = KTX.ktxTexture_GetImageSize(tex, level);

                                byte[] imageBytes = new byte[(int)imageLength];
                                // Copied into a managed array because the native texture, and the
                                // buffer imagePointer points into, are destroyed before this
                                // method returns.
                                Marshal.Copy((nint)imagePointer, imageBytes, 0, (int)imageLength);
                                dataBoxes[index] = new DataBox(imageBytes, rowPitch, slicePitch);
                            }
                        }

                        // Next mip size
                        mipWidth = Math.Max(1, mipWidth / 2);
                        // Same halving as GetDataBoxes: a 16x16 base gives 8x8, 4x4, 2x2, 1x1, and
                        // the clamp keeps each size at 1 or more.
                        mipHeight = Math.Max(1, mipHeight / 2);
                    }

                    return (textureDescription, dataBoxes);
                }
                finally
                {
                    // Runs both on return and on any exception thrown after creation, so the
                    // native texture is released once on every path through the try.
                    KTX.ktxTexture_Destroy(tex);
                }
            }
        }

        /// <summary>
        /// Turns any KTX result other than success into an InvalidOperationException that names the
        /// error code.
        /// </summary>
        private static void CheckKtxError(ktx_error_code_e errCode)
        {
            if (errCode != ktx_error_code_e.KTX_SUCCESS)
            {
                throw new InvalidOperationException($"KTX operation failed with error code: {errCode}");
            }
        }

        /// <summary>
        /// Frees the data.
        /// </summary>
        public override void Free()
        {
            // The base class is freed first, then the data part. The null-conditional call lets
            // Free run when no data part was ever assigned.
            base.Free();
            this.TextureData?.Free();
        }

        /// <summary>
        /// Calc texture type.
        /// </summary>
        /// <param name="isArray">True if texture is an array.</param>
        /// <param name="isCubemap">True if texture is a cubemap</param>
        /// <param name="baseDepth">Depth of texture</param>
        /// <returns>Texture type</returns>
        public static TextureType CalcTextureType(bool isArray, bool isCubemap, uint baseDepth)
        {
            // The cubemap flag wins over depth, so a cubemap is never reported as 3D. A depth
            // above 1 gives Texture3D and ignores isArray; only otherwise does isArray choose
            // between Texture2DArray and Texture2D. Example: (false, false, 4) gives Texture3D,
            // and (true, false, 1) gives Texture2DArray.
            if (isCubemap == true)
            {
                return isArray ? TextureType.TextureCubeArray : TextureType.TextureCube;
            }
            else if (baseDepth > 1)
            {
                return TextureType.Texture3D;
            }
            else
            {
                return isArray ? TextureType.Texture2DArray : TextureType.Texture2D;
            }
        }

        /// <summary>
        /// Dispatches on the Basis color model: UASTC and ETC1S each have their own preference
        /// table, and any other model throws NotSupportedException.
        /// </summary>
        private unsafe static ktx_transcode_fmt_e GetTranscodeFormat(ktxTexture2* tex2)
        {
            // Transcoding https://github.khronos.org/KTX-Software/libktx/index.html#transcoding

            // Select output format based on basis file's color model: ETC1S or UASTC.
            khr_df_model_e colorModel = KTX.ktxTexture2_GetColorModel_e(tex2);

            ktx_transcode_fmt_e transcodeFormat = colorModel switch
            {
                khr_df_model_e.KHR_DF_MODEL_UASTC => UASTC_getTranscodeFormat(tex2),
                khr_df_model_e.KHR_DF_MODEL_ETC1S => ETC1S_getTranscodeFormat(tex2),
                _ => throw new NotSupportedException($"Unexpected color model: {colorModel}")
            };

            return transcodeFormat;
        }

        /// <summary>
        /// Picks the transcode target for ETC1S data from a table with one row per component count.
        /// Within a row, entries are tried in order and the first whose PixelFormat the device
        /// supports wins.
        /// </summary>
        unsafe static ktx_transcode_fmt_e ETC1S_getTranscodeFormat(ktxTexture2* tex2)
        {
            //https://github.khronos.org/KTX-Software/libktx/index.html#transcoding-basis-data

            uint numComponents = KTX.ktxTexture2_GetNumComponents(tex2);

            // Rows are indexed by component count minus one, so one to four components select a
            // row. Each entry pairs the PixelFormat checked for support with the transcode target
            // handed to the library.
            var transcodeFormats = new[]
            {
                // 1/1
                new List<(PixelFormat, ktx_transcode_fmt_e)> {
                    (PixelFormat.EAC_R11_UNorm, ktx_transcode_fmt_e.KTX_TTF_ETC2_EAC_R11),
                },

                // 2/2
                new List<(PixelFormat, ktx_transcode_fmt_e)> {
                    (PixelFormat.EAC_R11G11_UNorm, ktx_transcode_fmt_e.KTX_TTF_ETC2_EAC_RG11),
                    (PixelFormat.ETC2_R8G8B8_UNorm, ktx_transcode_fmt_e.KTX_TTF_ETC1_RGB),
                    (PixelFormat.BC5_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC5_RG),
                },

                // 3/4
                new List<(PixelFormat, ktx_transcode_fmt_e)>{
                    (PixelFormat.ETC2_R8G8B8_UNorm, ktx_transcode_fmt_e.KTX_TTF_ETC1_RGB),
                    (PixelFormat.BC7_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC7_RGBA),
                    (PixelFormat.BC1_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC1_RGB),
                    (PixelFormat.PVRTC1_RGBA_4BPP_UNorm, ktx_transcode_fmt_e.KTX_TTF_PVRTC1_4_RGB),
                },

                // 4/4
                new List<(PixelFormat, ktx_transcode_fmt_e)> {
                    (PixelFormat.ETC2_R8G8B8A8_UNorm, ktx_transcode_fmt_e.KTX_TTF_ETC2_RGBA),
                    (PixelFormat.BC7_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC7_RGBA),
                    (PixelFormat.BC3_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC3_RGBA),
                    (PixelFormat.PVRTC1_RGBA_4BPP_UNorm, ktx_transcode_fmt_e.KTX_TTF_PVRTC1_4_RGBA),
                },
            };

            // If no such format is supported fall back to uncompressed RGBA32
            var selectedTranscodeFormat = ktx_transcode_fmt_e.KTX_TTF_RGBA32;

            // Example: a 3-component texture selects row 2. On a device without ETC2 but with BC7,
            // the first entry fails and KTX_TTF_BC7_RGBA is returned.
            var formats = transcodeFormats[numComponents - 1];

            foreach (var format in formats)
            {
                // The break keeps the earliest supported entry, so list order is the priority
                // order.
                if (IsTextureFormatSupported(format.Item1))
                {
                    selectedTranscodeFormat = format.Item2;
                    break;
                }
            }

            // When nothing in the row is supported, the RGBA32 fallback set above is returned,
            // which gives uncompressed 8-bit RGBA.
            return selectedTranscodeFormat;
        }

        /// <summary>
        /// Same selection as the ETC1S variant, but from a UASTC table in which ASTC 4x4 and then
        /// BC7 head every row, ahead of the channel-specific formats.
        /// </summary>
        unsafe static ktx_transcode_fmt_e UASTC_getTranscodeFormat(ktxTexture2* tex2)
        {
            //https://github.khronos.org/KTX-Software/libktx/index.html#uastc-file-decoding-function-reference

            uint numComponents = KTX.ktxTexture2_GetNumComponents(tex2);

            var transcodeFormats = new[]
            {
                // 1/1
                new List<(PixelFormat, ktx_transcode_fmt_e)> {
                    (PixelFormat.ASTC_4x4_UNorm, ktx_transcode_fmt_e.KTX_TTF_ASTC_4x4_RGBA),
                    (PixelFormat.BC7_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC7_RGBA),
                    (PixelFormat.EAC_R11_UNorm, ktx_transcode_fmt_e.KTX_TTF_ETC2_EAC_R11),
                    (PixelFormat.BC4_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC4_R),
                },

                // 2/2
                new List<(PixelFormat, ktx_transcode_fmt_e)> {
                    (PixelFormat.ASTC_4x4_UNorm, ktx_transcode_fmt_e.KTX_TTF_ASTC_4x4_RGBA),
                    (PixelFormat.BC7_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC7_RGBA),
                    (PixelFormat.EAC_R11G11_UNorm, ktx_transcode_fmt_e.KTX_TTF_ETC2_EAC_RG11),
                    (PixelFormat.BC5_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC5_RG),
                },

                // 3/4
                new List<(PixelFormat, ktx_transcode_fmt_e)> {
                    (PixelFormat.ASTC_4x4_UNorm, ktx_transcode_fmt_e.KTX_TTF_ASTC_4x4_RGBA),
                    (PixelFormat.BC7_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC7_RGBA),
                    (PixelFormat.ETC2_R8G8B8_UNorm, ktx_transcode_fmt_e.KTX_TTF_ETC1_RGB),
                    (PixelFormat.BC1_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC1_RGB),
                    (PixelFormat.PVRTC1_RGB_4BPP_UNorm, ktx_transcode_fmt_e.KTX_TTF_PVRTC1_4_RGB),
                },

                // 4/4
                new List<(PixelFormat, ktx_transcode_fmt_e)> {
                    (PixelFormat.ASTC_4x4_UNorm, ktx_transcode_fmt_e.KTX_TTF_ASTC_4x4_RGBA),
                    (PixelFormat.BC7_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC7_RGBA),
                    (PixelFormat.ETC2_R8G8B8A8_UNorm, ktx_transcode_fmt_e.KTX_TTF_ETC2_RGBA),
                    (PixelFormat.BC3_UNorm, ktx_transcode_fmt_e.KTX_TTF_BC3_RGBA),
                    (PixelFormat.PVRTC1_RGBA_4BPP_UNorm, ktx_transcode_fmt_e.KTX_TTF_PVRTC1_4_RGBA),
                }
            };

            // If no such format is supported fall back to uncompressed RGBA32
            var selectedTranscodeFormat = ktx_transcode_fmt_e.KTX_TTF_RGBA32;

            // Example: a 1-component texture on a device that supports neither ASTC 4x4 nor BC7
            // but does support EAC R11 gets KTX_TTF_ETC2_EAC_R11.
            var formats = transcodeFormats[numComponents - 1];

            foreach (var format in formats)
            {
                if (IsTextureFormatSupported(format.Item1))
                {
                    selectedTranscodeFormat = format.Item2;
                    break;
                }
            }

            return selectedTranscodeFormat;
        }

        /// <summary>
        /// Support is asked of the GraphicsContext resolved from the current Application's
        /// container. Both the transcode choice and the format check in the KTX path therefore
        /// depend on an application with a graphics context being set up.
        /// </summary>
        private static bool IsTextureFormatSupported(PixelFormat format)
        {
            return Application.Current.Container.Resolve<GraphicsContext>().Capabilities.IsTextureFormatSupported(format);
        }

        private static unsafe VkFormat GetVkFormatAfterTranscoding(ktxTexture2* tex2, ktx_transcode_fmt_e transcodeFormat)
        {
            khr_df_transfer_e transfer = KTX.ktxTexture2_GetOETF_e(tex2);
            khr_df_model_e colorModel = KTX.ktxTexture2_GetColorModel_e(tex2);
            var pDfd = tex2->pDfd;
            var samples = pDfd + 1;
            var numSamples = ((((samples[1] >> 16) & 0xFFFF) >> 2) - 6) / 4;
            var firstSampleChannels = (khr_df_model_channels_e)((samples[6] >> 24) & 0xF);
            var lastSampleChannels = (khr_df_model_channels_e)((samples[10] >> 24) & 0xF);

            // Detect whether the source data carries alpha
            bool hasAlpha = false;

            if (colorModel == khr_df_model_e.KHR_DF_MODEL_ETC1S)
            {
                hasAlpha = ((numSamples == 2) && (lastSampleChannels == khr_df_model_channels_e.KHR_DF_CHANNEL_ETC1S_AAA || lastSampleChannels == khr_df_model_channels_e.KHR_DF_CHANNEL_ETC1S_GGG));
            }
            else
            {
                hasAlpha = (firstSampleChannels == khr_df_model_channels_e.KHR_DF_CHANNEL_UASTC_RGBA || lastSampleChannels == khr_df_model_channels_e.KHR_DF_CHANNEL_UASTC_RRRG);
            }

            // Resolve automatic selections into their RGB or RGBA variant.
            switch (transcodeFormat)
            {
                case ktx_transcode_fmt_e.KTX_TTF_BC1_OR_3:
                    transcodeFormat = hasAlpha ? ktx_transcode_fmt_e.KTX_TTF_BC3_RGBA : ktx_transcode_fmt_e.KTX_TTF_BC1_RGB;
                    break;

                case ktx_transcode_fmt_e.KTX_TTF_ETC:
                    transcodeFormat = hasAlpha ? ktx_transcode_fmt_e.KTX_TTF_ETC2_RGBA : ktx_transcode_fmt_e.KTX_TTF_ETC1_RGB;
                    break;

                case ktx_transcode_fmt_e.KTX_TTF_PVRTC1_4_RGBA:
                    transcodeFormat = hasAlpha ? ktx_transcode_fmt_e.KTX_TTF_PVRTC1_4_RGBA : ktx_transcode_fmt_e.KTX_TTF_PVRTC1_4_RGB;
                    break;

                case ktx_transcode_fmt_e.KTX_TTF_PVRTC2_4_RGBA:
                    transcodeFormat = hasAlpha ? ktx_transcode_fmt_e.KTX_TTF_PVRTC2_4_RGBA : ktx_transcode_fmt_e.KTX_TTF_PVRTC2_4_RGB;
                    break;
            }

            bool isSRGB = (transfer == khr_df_transfer_e.KHR_DF_TRANSFER_SRGB);

            var vkFormat = transcodeFormat switch
            {
                ktx_transcode_fmt_e.KTX_TTF_ETC1_RGB => isSRGB ? VkFormat.VK_FORMAT_ETC2_R8G8B8_SRGB_BLOCK : VkFormat.VK_FORMAT_ETC2_R8G8B8_UNORM_BLOCK, // ETC1_RGB is a subset of ETC2_R8G8B8
                ktx_transcode_fmt_e.KTX_TTF_ETC2_RGBA => isSRGB ? VkFormat.VK_FORMAT_ETC2_R8G8B8A8_SRGB_BLOCK : VkFormat.VK_FORMAT_ETC2_R8G8B8A8_UNORM_BLOCK,
                ktx_transcode_fmt_e.KTX_TTF_ETC2_EAC_R11 => VkFormat.VK_FORMAT_EAC_R11_UNORM_BLOCK,
                ktx_transcode_fmt_e.KTX_TTF_ETC2_EAC_RG11 => VkFormat.VK_FORMAT_EAC_R11G11_UNORM_BLOCK,
                ktx_transcode_fmt_e.KTX_TTF_BC1_RGB => isSRGB ? VkFormat.VK_FORMAT_BC1_RGB_SRGB_BLOCK : VkFormat.VK_FORMAT_BC1_RGB_UNORM_BLOCK,
                ktx_transcode_fmt_e.KTX_TTF_BC3_RGBA => isSRGB ? VkFormat.VK_FORMAT_BC3_SRGB_BLOCK : VkFormat.VK_FORMAT_BC3_UNORM_BLOCK,
                ktx_transcode_fmt_e.KTX_TTF_BC4_R => VkFormat.VK_FORMAT_BC4_UNORM_BLOCK,
                ktx_transcode_fmt_e.KTX_TTF_BC5_RG => VkFormat.VK_FORMAT_BC5_UNORM_BLOCK,
                ktx_transcode_fmt_e.KTX_TTF_PVRTC1_4_RGB => isSRGB ? VkFormat.VK_FORMAT_PVRTC1_4BPP_SRGB_BLOCK_IMG : VkFormat.VK_FORMAT_PVRTC1_4BPP_UNORM_BLOCK_IMG,
                ktx_transcode_fmt_e.KTX_TTF_PVRTC1_4_RGBA => isSRGB ? VkFormat.VK_FORMAT_PVRTC2_4BPP_SRGB_BLOCK_IMG : VkFormat.VK_FORMAT_PVRTC2_4BPP_UNORM_BLOCK_IMG,
                ktx_transcode_fmt_e.KTX_TTF_BC7_RGBA => isSRGB ? VkFormat.VK_FORMAT_BC7_SRGB_BLOCK : VkFormat.VK_FORMAT_BC7_UNORM_BLOCK,
                ktx_transcode_fmt_e.KTX_TTF_ASTC_4x4_RGBA => isSRGB ? VkFormat.VK_FORMAT_ASTC_4x4_SRGB_BLOCK : VkFormat.VK_FORMAT_ASTC_4x4_UNORM_BLOCK,
                ktx_transcode_fmt_e.KTX_TTF_BGR565 => VkFormat.VK_FORMAT_B5G6R5_UNORM_PACK16,
                ktx_transcode_fmt_e.KTX_TTF_RGBA4444 => VkFormat.VK_FORMAT_R4G4B4A4_UNORM_PACK16,
                ktx_transcode_fmt_e.KTX_TTF_RGBA32 => isSRGB ? VkFormat.VK_FORMAT_R8G8B8A8_SRGB : VkFormat.VK_FORMAT_R8G8B8A8_UNORM,
                _ => throw new NotSupportedException($"Unexpected transcode format: {transcodeFormat}"),
            };

            return vkFormat;
        }

        /// <summary>
        /// Maps a Vulkan format to the matching Evergine PixelFormat and returns Unknown for any
        /// format not listed, so the caller can raise its own error. Some Vulkan formats share a
        /// target: both BC1 RGB and BC1 RGBA map to BC1_UNorm.
        /// </summary>
        public static PixelFormat VkFormatToEvergineFormat(VkFormat vkFormat)
        {
            // The ASTC SFLOAT range is converted by offset: the n-th Vulkan ASTC SFLOAT format
            // becomes ASTC_4x4_Float + n, so the format two past 4x4 SFLOAT maps to ASTC_4x4_Float
            // + 2. This relies on both enums listing these formats contiguously and in the same
            // order.
            return vkFormat switch
            {
                VkFormat.VK_FORMAT_R4G4B4A4_UNORM_PACK16 => PixelFormat.R4_G4_B4_A4_UNorm,
                VkFormat.VK_FORMAT_B4G4R4A4_UNORM_PACK16 => PixelFormat.B4_G4_R4_A4_UNorm,

                VkFormat.VK_FORMAT_B5G6R5_UNORM_PACK16 => PixelFormat.B5G6R5_UNorm,
                VkFormat.VK_FORMAT_B5G5R5A1_UNORM_PACK16 => PixelFormat.B5G5R5A1_UNorm,

                VkFormat.VK_FORMAT_R8_UNORM => PixelFormat.R8_UNorm,
                VkFormat.VK_FORMAT_R8_SNORM => PixelFormat.R8_SNorm,
                VkFormat.VK_FORMAT_R8_UINT => PixelFormat.R8_UInt,
                VkFormat.VK_FORMAT_R8_SINT => PixelFormat.R8_SInt,

                VkFormat.VK_FORMAT_R8G8_UNORM => PixelFormat.R8G8_UNorm,
                VkFormat.VK_FORMAT_R8G8_SNORM => PixelFormat.R8G8_SNorm,
                VkFormat.VK_FORMAT_R8G8_UINT => PixelFormat.R8G8_UInt,
                VkFormat.VK_FORMAT_R8G8_SINT => PixelFormat.R8G8_SInt,

                VkFormat.VK_FORMAT_B8G8R8_UNORM => PixelFormat.B8G8R8X8_UNorm,
                VkFormat.VK_FORMAT_B8G8R8_SRGB => PixelFormat.B8G8R8X8_UNorm_SRgb,

                VkFormat.VK_FORMAT_R8G8B8A8_UNORM => PixelFormat.R8G8B8A8_UNorm,
                VkFormat.VK_FORMAT_R8G8B8A8_SNORM => PixelFormat.R8G8B8A8_SNorm,
                VkFormat.VK_FORMAT_R8G8B8A8_UINT => PixelFormat.R8G8B8A8_UInt,
                VkFormat.VK_FORMAT_R8G8B8A8_SINT => PixelFormat.R8G8B8A8_SInt,
                VkFormat.VK_FORMAT_R8G8B8A8_SRGB => PixelFormat.R8G8B8A8_UNorm_SRgb,

                VkFormat.VK_FORMAT_B8G8R8A8_UNORM => PixelFormat.B8G8R8A8_UNorm,
                VkFormat.VK_FORMAT_B8G8R8A8_SRGB => PixelFormat.B8G8R8A8_UNorm_SRgb,

                VkFormat.VK_FORMAT_R16_UNORM => PixelFormat.R16_UNorm,
                VkFormat.VK_FORMAT_R16_SNORM => PixelFormat.R16_SNorm,
                VkFormat.VK_FORMAT_R16_UINT => PixelFormat.R16_UInt,
                VkFormat.VK_FORMAT_R16_SINT => PixelFormat.R16_SInt,
                VkFormat.VK_FORMAT_R16_SFLOAT => PixelFormat.R16_Float,

                VkFormat.VK_FORMAT_R16G16_UNORM => PixelFormat.R16G16_UNorm,
                VkFormat.VK_FORMAT_R16G16_SNORM => PixelFormat.R16G16_SNorm,
                VkFormat.VK_FORMAT_R16G16_UINT => PixelFormat.R16G16_UInt,
                VkFormat.VK_FORMAT_R16G16_SINT => PixelFormat.R16G16_SInt,
                VkFormat.VK_FORMAT_R16G16_SFLOAT => PixelFormat.R16G16_Float,

                VkFormat.VK_FORMAT_R16G16B16A16_UNORM => PixelFormat.R16G16B16A16_UNorm,
                VkFormat.VK_FORMAT_R16G16B16A16_SNORM => PixelFormat.R16G16B16A16_SNorm,
                VkFormat.VK_FORMAT_R16G16B16A16_UINT => PixelFormat.R16G16B16A16_UInt,
                VkFormat.VK_FORMAT_R16G16B16A16_SINT => PixelFormat.R16G16B16A16_SInt,
                VkFormat.VK_FORMAT_R16G16B16A16_SFLOAT => PixelFormat.R16G16B16A16_Float,

                VkFormat.VK_FORMAT_R32_UINT => PixelFormat.R32_UInt,
                VkFormat.VK_FORMAT_R32_SINT => PixelFormat.R32_SInt,
                VkFormat.VK_FORMAT_R32_SFLOAT => PixelFormat.R32_Float,

                VkFormat.VK_FORMAT_R32G32_UINT => PixelFormat.R32G32_UInt,
                VkFormat.VK_FORMAT_R32G32_SINT => PixelFormat.R32G32_SInt,
                VkFormat.VK_FORMAT_R32G32_SFLOAT => PixelFormat.R32G32_Float,

                VkFormat.VK_FORMAT_R32G32B32_UINT => PixelFormat.R32G32B32_UInt,
                VkFormat.VK_FORMAT_R32G32B32_SINT => PixelFormat.R32G32B32_SInt,
                VkFormat.VK_FORMAT_R32G32B32_SFLOAT => PixelFormat.R32G32B32_Float,

                VkFormat.VK_FORMAT_R32G32B32A32_UINT => PixelFormat.R32G32B32A32_UInt,
                VkFormat.VK_FORMAT_R32G32B32A32_SINT => PixelFormat.R32G32B32A32_SInt,
                VkFormat.VK_FORMAT_R32G32B32A32_SFLOAT => PixelFormat.R32G32B32A32_Float,

                VkFormat.VK_FORMAT_D16_UNORM => PixelFormat.D16_UNorm,
                VkFormat.VK_FORMAT_D32_SFLOAT => PixelFormat.D32_Float,
                VkFormat.VK_FORMAT_D24_UNORM_S8_UINT => PixelFormat.D24_UNorm_S8_UInt,
                VkFormat.VK_FORMAT_D32_SFLOAT_S8_UINT => PixelFormat.D32_Float_S8X24_UInt,

                VkFormat.VK_FORMAT_BC1_RGB_UNORM_BLOCK => PixelFormat.BC1_UNorm,
                VkFormat.VK_FORMAT_BC1_RGB_SRGB_BLOCK => PixelFormat.BC1_UNorm_SRgb,
                VkFormat.VK_FORMAT_BC1_RGBA_UNORM_BLOCK => PixelFormat.BC1_UNorm,
                VkFormat.VK_FORMAT_BC1_RGBA_SRGB_BLOCK => PixelFormat.BC1_UNorm_SRgb,
                VkFormat.VK_FORMAT_BC2_UNORM_BLOCK => PixelFormat.BC2_UNorm,
                VkFormat.VK_FORMAT_BC2_SRGB_BLOCK => PixelFormat.BC2_UNorm_SRgb,
                VkFormat.VK_FORMAT_BC3_UNORM_BLOCK => PixelFormat.BC3_UNorm,
                VkFormat.VK_FORMAT_BC3_SRGB_BLOCK => PixelFormat.BC3_UNorm_SRgb,
                VkFormat.VK_FORMAT_BC4_UNORM_BLOCK => PixelFormat.BC4_UNorm,
                VkFormat.VK_FORMAT_BC4_SNORM_BLOCK => PixelFormat.BC4_SNorm,
                VkFormat.VK_FORMAT_BC5_UNORM_BLOCK => PixelFormat.BC5_UNorm,
                VkFormat.VK_FORMAT_BC5_SNORM_BLOCK => PixelFormat.BC5_SNorm,
                VkFormat.VK_FORMAT_BC6H_UFLOAT_BLOCK => PixelFormat.BC6H_Uf16,
                VkFormat.VK_FORMAT_BC6H_SFLOAT_BLOCK => PixelFormat.BC6H_Sf16,
                VkFormat.VK_FORMAT_BC7_UNORM_BLOCK => PixelFormat.BC7_UNorm,
                VkFormat.VK_FORMAT_BC7_SRGB_BLOCK => PixelFormat.BC7_UNorm_SRgb,
                VkFormat.VK_FORMAT_ETC2_R8G8B8_UNORM_BLOCK => PixelFormat.ETC2_R8G8B8_UNorm,
                VkFormat.VK_FORMAT_ETC2_R8G8B8A8_UNORM_BLOCK => PixelFormat.ETC2_R8G8B8A8_UNorm,
                VkFormat.VK_FORMAT_ETC2_R8G8B8A8_SRGB_BLOCK => PixelFormat.ETC2_R8G8B8A8_UNorm_SRgb,
                VkFormat.VK_FORMAT_EAC_R11_UNORM_BLOCK => PixelFormat.EAC_R11_UNorm,
                VkFormat.VK_FORMAT_EAC_R11_SNORM_BLOCK => PixelFormat.EAC_R11_SNorm,
                VkFormat.VK_FORMAT_EAC_R11G11_UNORM_BLOCK => PixelFormat.EAC_R11G11_UNorm,
                VkFormat.VK_FORMAT_EAC_R11G11_SNORM_BLOCK => PixelFormat.EAC_R11G11_SNorm,
                VkFormat.VK_FORMAT_ASTC_4x4_UNORM_BLOCK => PixelFormat.ASTC_4x4_UNorm,
                VkFormat.VK_FORMAT_ASTC_4x4_SRGB_BLOCK => PixelFormat.ASTC_4x4_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_5x4_UNORM_BLOCK => PixelFormat.ASTC_5x4_UNorm,
                VkFormat.VK_FORMAT_ASTC_5x4_SRGB_BLOCK => PixelFormat.ASTC_5x4_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_5x5_UNORM_BLOCK => PixelFormat.ASTC_5x5_UNorm,
                VkFormat.VK_FORMAT_ASTC_5x5_SRGB_BLOCK => PixelFormat.ASTC_5x5_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_6x5_UNORM_BLOCK => PixelFormat.ASTC_6x5_UNorm,
                VkFormat.VK_FORMAT_ASTC_6x5_SRGB_BLOCK => PixelFormat.ASTC_6x5_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_6x6_UNORM_BLOCK => PixelFormat.ASTC_6x6_UNorm,
                VkFormat.VK_FORMAT_ASTC_6x6_SRGB_BLOCK => PixelFormat.ASTC_6x6_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_8x5_UNORM_BLOCK => PixelFormat.ASTC_8x5_UNorm,
                VkFormat.VK_FORMAT_ASTC_8x5_SRGB_BLOCK => PixelFormat.ASTC_8x5_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_8x6_UNORM_BLOCK => PixelFormat.ASTC_8x6_UNorm,
                VkFormat.VK_FORMAT_ASTC_8x6_SRGB_BLOCK => PixelFormat.ASTC_8x6_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_8x8_UNORM_BLOCK => PixelFormat.ASTC_8x8_UNorm,
                VkFormat.VK_FORMAT_ASTC_8x8_SRGB_BLOCK => PixelFormat.ASTC_8x8_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_10x5_UNORM_BLOCK => PixelFormat.ASTC_10x5_UNorm,
                VkFormat.VK_FORMAT_ASTC_10x5_SRGB_BLOCK => PixelFormat.ASTC_10x5_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_10x6_UNORM_BLOCK => PixelFormat.ASTC_10x6_UNorm,
                VkFormat.VK_FORMAT_ASTC_10x6_SRGB_BLOCK => PixelFormat.ASTC_10x6_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_10x8_UNORM_BLOCK => PixelFormat.ASTC_10x8_UNorm,
                VkFormat.VK_FORMAT_ASTC_10x8_SRGB_BLOCK => PixelFormat.ASTC_10x8_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_10x10_UNORM_BLOCK => PixelFormat.ASTC_10x10_UNorm,
                VkFormat.VK_FORMAT_ASTC_10x10_SRGB_BLOCK => PixelFormat.ASTC_10x10_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_12x10_UNORM_BLOCK => PixelFormat.ASTC_12x10_UNorm,
                VkFormat.VK_FORMAT_ASTC_12x10_SRGB_BLOCK => PixelFormat.ASTC_12x10_UNorm_SRgb,
                VkFormat.VK_FORMAT_ASTC_12x12_UNORM_BLOCK => PixelFormat.ASTC_12x12_UNorm,
                VkFormat.VK_FORMAT_ASTC_12x12_SRGB_BLOCK => PixelFormat.ASTC_12x12_UNorm_SRgb,
                >= VkFormat.VK_FORMAT_ASTC_4x4_SFLOAT_BLOCK and <= VkFormat.VK_FORMAT_ASTC_12x12_SFLOAT_BLOCK =>
                    // Convert VK_FORMAT_ASTC_4x4_SFLOAT_BLOCK + n to ASTC_4x4_Float + n
                    (PixelFormat)((int)PixelFormat.ASTC_4x4_Float + (int)(vkFormat - VkFormat.VK_FORMAT_ASTC_4x4_SFLOAT_BLOCK)),
                _ => PixelFormat.Unknown,
            };
        }
    }
}
