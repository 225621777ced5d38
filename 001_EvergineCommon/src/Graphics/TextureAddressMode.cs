/*
 * Texture coordinate addressing modes stored in a byte; Wrap is 0.
 */
namespace Evergine.Common.Graphics
{
    public enum TextureAddressMode : byte
    {
        Wrap,
        Mirror,
        Clamp,
        Border,
        Mirror_One,
    }
}
