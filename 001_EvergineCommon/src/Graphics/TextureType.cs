/*
 * Texture dimensions and array or cube kinds in a byte; Texture2D is 0, the default.
 */
namespace Evergine.Common.Graphics
{
    public enum TextureType : byte
    {
        Texture2D = 0,
        Texture2DArray,
        Texture1D,
        Texture1DArray,
        TextureCube,
        TextureCubeArray,
        Texture3D,
    }
}
