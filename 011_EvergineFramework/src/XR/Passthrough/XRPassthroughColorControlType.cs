namespace Evergine.Framework.XR.Passthrough
{
    /// <summary>
    /// The XR color control type
    /// </summary>
    public enum XRPassthroughColorControlType
    {
        /// <summary>
        /// None control
        /// </summary>
        None = 0,

        /// <summary>
        /// Image shifting in different directions
        /// </summary>
        ColorAdjustment,

        /// <summary>
        /// Each color channel has its own mapping
        /// </summary>
        ColorMap,

        /// <summary>
        /// All the color channels are mapped from the luminance of the input
        /// </summary>
        GrayscaleMap,
    }
}
