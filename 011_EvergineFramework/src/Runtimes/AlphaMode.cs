namespace Evergine.Framework.Runtimes
{
    /// <summary>
    /// The alpha rendering mode of a material.
    /// </summary>
    /// <remarks>
    /// See the material definition in the core extension for which defaults should be applied to each mode.
    /// </remarks>
    public enum AlphaMode
    {
        /// <summary>
        /// The alpha value is ignored and the rendered output is fully opaque.
        /// </summary>
        Opaque = 0,

        /// <summary>
        /// The rendered output is either fully opaque or fully transparent depending on
        /// the alpha value and the specified alpha cutoff value.
        /// </summary>
        Mask = 1,

        /// <summary>
        /// The alpha value is used, to determine the transparency of the rendered output.
        /// </summary>
        Blend = 2,
    }
}
