using System;

namespace Evergine.Assets.Extensions.DDS
{
    /*
        For the dwFlags field, uncompressed formats will use DDPF_RGB, and compressed formats will use DDPF_FOURCC. 
        In either case, DDPF_ALPHAPIXELS is set only if the format contains alpha data. 
        dwRGBBitCount will contain the total number of bits for the format:

        -------------------------------------------------------------
            Value   Description
        -------------------------------------------------------------
            0x1     DDPF_ALPHAPIXELS    Texture contains alpha data; dwRGBAlphaBitMask contains valid data.
            0x2     DDPF_ALPHA          Used in some older DDS files for alpha channel only uncompressed data (dwRGBBitCount contains the alpha channel bitcount; dwABitMask contains valid data)
            0x4     DDPF_FOURCC         Texture contains compressed RGB data; dwFourCC contains valid data.
            0x40    DDPF_RGB            Texture contains uncompressed RGB data; dwRGBBitCount and the RGB masks (dwRBitMask, dwGBitMask, dwBBitMask) contain valid data.
            0x200   DDPF_YUV            Used in some older DDS files for YUV uncompressed data (dwRGBBitCount contains the YUV bit count; dwRBitMask contains the Y mask, dwGBitMask contains the U mask, dwBBitMask contains the V mask)
            0x20000 DDPF_LUMINANCE      Used in some older DDS files for single channel color uncompressed data (dwRGBBitCount contains the luminance channel bit count; dwRBitMask contains the channel mask). Can be combined with DDPF_ALPHAPIXELS for a two channel DDS file.
        */
    [Flags]
    enum PixelFormatFlags : uint
    {
        /// <summary>
        /// Bit values read from the pixel-format flags field of a DDS file. They must match the
        /// comment table above, because header bytes are compared against them.
        /// </summary>
        AlphaPixels = 0x00000001,
        Alpha = 0x00000002,
        FourCC = 0x00000004,
        /// <summary>
        /// Set for uncompressed data, where the bit count and RGB masks are valid. FourCC is set
        /// for compressed data instead.
        /// </summary>
        Rgb = 0x00000040,
        Yuv = 0x00000200,
        Luminance = 0x00020000,
    }
}
