namespace Evergine.Common.Graphics
{
    public static class IndexFormatHelpers
    {
        /// <summary>
        /// Gets the size in bytes of one index.
        /// </summary>
        public static int GetSizeInBytes(this IndexFormat format)
        {
            return format == IndexFormat.UInt32 ? 4 : 2;
        }
    }
}
