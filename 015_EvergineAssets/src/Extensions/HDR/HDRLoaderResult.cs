/*
 * Decoded HDR image returned by the loader: pixel width, height and data bytes.
 */
namespace Evergine.Assets.Extensions.HDR
{
    internal struct HDRLoaderResult
    {
        public int Width;
        public int Height;
        public byte[] Data;
    }
}
