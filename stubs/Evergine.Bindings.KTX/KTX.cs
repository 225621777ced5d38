// Plain stand-in: the native KTX library (libktx) is not available here; no KTX container is parsed or transcoded.
namespace Evergine.Bindings.KTX
{
    /// <summary>
    /// Result codes of the KTX functions.
    /// </summary>
    public enum ktx_error_code_e
    {
        KTX_SUCCESS = 0,
        KTX_UNSUPPORTED_FEATURE = 17,
    }

    /// <summary>
    /// Flags of <see cref="KTX.ktxTexture_CreateFromMemory"/>.
    /// </summary>
    public enum ktxTextureCreateFlagBits
    {
        KTX_TEXTURE_CREATE_LOAD_IMAGE_DATA_BIT = 1,
    }

    /// <summary>
    /// Target formats of Basis Universal transcoding.
    /// </summary>
    public enum ktx_transcode_fmt_e
    {
        KTX_TTF_ETC1_RGB = 0,
        KTX_TTF_ETC2_RGBA = 1,
        KTX_TTF_BC1_RGB = 2,
        KTX_TTF_BC3_RGBA = 3,
        KTX_TTF_BC4_R = 4,
        KTX_TTF_BC5_RG = 5,
        KTX_TTF_BC7_RGBA = 6,
        KTX_TTF_PVRTC1_4_RGB = 8,
        KTX_TTF_PVRTC1_4_RGBA = 9,
        KTX_TTF_ASTC_4x4_RGBA = 10,
        KTX_TTF_RGBA32 = 13,
        KTX_TTF_BGR565 = 15,
        KTX_TTF_RGBA4444 = 16,
        KTX_TTF_PVRTC2_4_RGB = 18,
        KTX_TTF_PVRTC2_4_RGBA = 19,
        KTX_TTF_ETC2_EAC_R11 = 20,
        KTX_TTF_ETC2_EAC_RG11 = 21,
        KTX_TTF_ETC = 22,
        KTX_TTF_BC1_OR_3 = 23,
    }

    /// <summary>
    /// Color models of a data format descriptor.
    /// </summary>
    public enum khr_df_model_e
    {
        KHR_DF_MODEL_ETC1S = 163,
        KHR_DF_MODEL_UASTC = 166,
    }

    /// <summary>
    /// Channel ids of a data format descriptor sample.
    /// </summary>
    public enum khr_df_model_channels_e
    {
        KHR_DF_CHANNEL_UASTC_RGBA = 3,
        KHR_DF_CHANNEL_ETC1S_GGG = 4,
        KHR_DF_CHANNEL_UASTC_RRRG = 5,
        KHR_DF_CHANNEL_ETC1S_AAA = 15,
    }

    /// <summary>
    /// Transfer functions of a data format descriptor.
    /// </summary>
    public enum khr_df_transfer_e
    {
        KHR_DF_TRANSFER_SRGB = 2,
    }

    /// <summary>
    /// The header of a loaded KTX texture.
    /// </summary>
    public struct ktxTexture
    {
        public byte isArray;
        public byte isCubemap;
        public uint baseWidth;
        public uint baseHeight;
        public uint baseDepth;
        public uint numLevels;
        public uint numLayers;
        public uint numFaces;
    }

    /// <summary>
    /// A loaded KTX2 texture.
    /// </summary>
    public unsafe struct ktxTexture2
    {
        public ktxTexture Base;
        public uint* pDfd;
    }

    /// <summary>
    /// The KTX functions. Creating a texture always fails with
    /// <see cref="ktx_error_code_e.KTX_UNSUPPORTED_FEATURE"/>, so no texture is ever handed out
    /// and the other functions are never reached with one.
    /// </summary>
    public static unsafe class KTX
    {
        public static ktx_error_code_e ktxTexture_CreateFromMemory(byte* bytes, nuint size, uint createFlags, ktxTexture** newTex)
        {
            *newTex = null;
            return ktx_error_code_e.KTX_UNSUPPORTED_FEATURE;
        }

        public static void ktxTexture_Destroy(ktxTexture* texture)
        {
        }

        public static VkFormat ktxTexture_GetVkFormat(ktxTexture* texture) => VkFormat.VK_FORMAT_UNDEFINED;

        public static bool ktxTexture_NeedsTranscoding(ktxTexture* texture) => false;

        public static nuint ktxTexture_GetDataSize(ktxTexture* texture) => 0;

        public static byte* ktxTexture_GetData(ktxTexture* texture) => null;

        public static ktx_error_code_e ktxTexture_GetImageOffset(ktxTexture* texture, uint level, uint layer, uint faceSlice, ref nuint offset) => ktx_error_code_e.KTX_UNSUPPORTED_FEATURE;

        public static nuint ktxTexture_GetImageSize(ktxTexture* texture, uint level) => 0;

        public static ktx_error_code_e ktxTexture2_TranscodeBasis(ktxTexture2* texture, ktx_transcode_fmt_e outputFormat, uint transcodeFlags) => ktx_error_code_e.KTX_UNSUPPORTED_FEATURE;

        public static khr_df_model_e ktxTexture2_GetColorModel_e(ktxTexture2* texture) => default;

        public static uint ktxTexture2_GetNumComponents(ktxTexture2* texture) => 0;

        public static khr_df_transfer_e ktxTexture2_GetOETF_e(ktxTexture2* texture) => default;
    }
}
