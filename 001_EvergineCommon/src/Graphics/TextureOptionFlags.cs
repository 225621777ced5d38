/*
 * Option bits for textures; TextureCube is bit 0, and None is 0.
 */
namespace Evergine.Common.Graphics
{
    public enum TextureOptionFlags : byte
    {
        None = 0,
        TextureCube = 1 << 0,
    }
}
