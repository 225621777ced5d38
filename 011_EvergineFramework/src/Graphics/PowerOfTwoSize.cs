namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Power of 2 texture size.
    /// </summary>
    public enum PowerOfTwoSize
    {
        /// <summary>
        /// Size of 16.
        /// </summary>
        Size_16 = 16,

        /// <summary>
        /// Size of 32.
        /// </summary>
        Size_32 = 32,

        /// <summary>
        /// Size of 64.
        /// </summary>
        Size_64 = 64,

        /// <summary>
        /// Size of 128.
        /// </summary>
        Size_128 = 128,

        /// <summary>
        /// Size of 256.
        /// </summary>
        Size_256 = 256,

        /// <summary>
        /// Size of 512.
        /// </summary>
        Size_512 = 512,

        /// <summary>
        /// Size of 1024.
        /// </summary>
        Size_1024 = 1024,

        /// <summary>
        /// Size of 2048.
        /// </summary>
        Size_2048 = 2048,

        /// <summary>
        /// Size of 4096.
        /// </summary>
        Size_4096 = 4096,
    }
}
