namespace Evergine.Common.Graphics
{
    /// <summary>
    /// The depth range of the clip space.
    /// </summary>
    public enum ClipDepth : byte
    {
        /// <summary>
        /// Depth range from 0 to 1.
        /// </summary>
        ZeroToOne = 0,

        /// <summary>
        /// Depth range from -1 to 1.
        /// </summary>
        NegativeOneToOne = 1,
    }
}
