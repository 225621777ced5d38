namespace Evergine.Framework
{
    /// <summary>
    /// How a virtual screen is stretched to fill the real one.
    /// </summary>
    public enum StretchMode
    {
        /// <summary>
        /// Both axes are scaled to the screen; the aspect ratio is not kept.
        /// </summary>
        Fill,

        /// <summary>
        /// Scaled uniformly to fit inside the screen.
        /// </summary>
        Uniform,

        /// <summary>
        /// Scaled uniformly to cover the whole screen.
        /// </summary>
        UniformToFill,
    }
}
