using System.Runtime.InteropServices;

namespace Evergine.Framework.Assets.Extensions
{   
    /// <summary>
    /// Sequential layout keeps the five ints in declared order, 20 bytes per level, so a mip table
    /// can be copied as raw memory. OffsetInBytes plus SizeInBytes gives the end of a level within
    /// the image data.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct ImageMipInfo
    {
        /// <summary>
        /// Width of the level.
        /// </summary>
        public int Width;

        /// <summary>
        /// Height of the level.
        /// </summary>
        public int Height;

        /// <summary>
        /// Depth of the level.
        /// </summary>
        public int Depth;

        /// <summary>
        /// Offset of the level in the image data.
        /// </summary>
        public int OffsetInBytes;

        /// <summary>
        /// Size of the level in bytes.
        /// </summary>
        public int SizeInBytes;
    }
}
