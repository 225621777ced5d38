namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Available states for Depth mode.
    /// </summary>
    public enum DepthMode : byte
    {
        /// <summary>
        /// Depth read enabling z buffer is used.
        /// </summary>
        Read = 0,

        /// <summary>
        /// Depth write enabling z buffer is used.
        /// </summary>
        Write,

        /// <summary>
        /// Depth write disabling z buffer.
        /// </summary>
        None,
    }

    /// <summary>
    /// Available states for Depth bias.
    /// </summary>
    public enum DepthBias : byte
    {
        /// <summary>
        /// Depth bias is disabled.
        /// </summary>
        Zero,

        /// <summary>
        /// Depth bias is activated in positive way.
        /// </summary>
        Positive,

        /// <summary>
        /// Depth bias is activated in negative way.
        /// </summary>
        Negative,
    }
}
