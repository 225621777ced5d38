namespace Evergine.Common.Graphics
{
    /// <summary>
    /// Culling mode to apply.
    /// </summary>
    public enum CullMode : byte
    {
        /// <summary>
        /// Do not cull the rasterization flags.
        /// </summary>
        None = 1,

        /// <summary>
        /// Cull the front flags.
        /// </summary>
        Front = 2,

        /// <summary>
        /// Cull the back flags.
        /// </summary>
        Back = 3,
    }
}
