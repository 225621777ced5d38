namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Camera projection type.
    /// </summary>
    public enum CameraProjectionType
    {
        /// <summary>
        /// Perspective projection type.
        /// </summary>
        Perspective,

        /// <summary>
        /// Orthographic projection type.
        /// </summary>
        Orthographic,
    }
}
