/*
 * Two internal enums naming compressed PVRTC texture format constants for the KTX code, one for
 * the sRGB variants and one for the other image formats.
 */
namespace Evergine.Assets.Extensions.KTX
{
    internal enum ExtPvrtcSrgb
    {
        CompressedSrgbPvrtc2Bppv1Ext = 0x8A54,
        CompressedSrgbPvrtc4Bppv1Ext = 0x8A55,
        CompressedSrgbAlphaPvrtc2Bppv1Ext = 0x8A56,
        CompressedSrgbAlphaPvrtc4Bppv1Ext = 0x8A57,
        CompressedSrgbAlphaPvrtc2Bppv2Img = 0x93F0,
        CompressedSrgbAlphaPvrtc4Bppv2Img = 0x93F1,
    }

    internal enum ImgTextureCompressionPvrtc
    {
        CompressedRgbPvrtc4Bppv1Img = 0x8C00,
        CompressedRgbPvrtc2Bppv1Img = 0x8C01,
        CompressedRgbaPvrtc4Bppv1Img = 0x8C02,
        CompressedRgbaPvrtc2Bppv1Img = 0x8C03,
    }
}
