namespace Evergine.Common
{
    /// <summary>
    /// The graphics adapter types.
    /// </summary>
    public enum AdapterType
    {
        /// <summary>
        /// DirectX adapter.
        /// </summary>
        DirectX = 0,

        /// <summary>
        /// OpenGL ES adapter.
        /// </summary>
        OpenGLES = 1,

        /// <summary>
        /// OpenGL adapter.
        /// </summary>
        OpenGL = 2,
    }
}
