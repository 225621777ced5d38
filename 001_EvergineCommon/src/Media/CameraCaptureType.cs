namespace Evergine.Common.Media
{
    /// <summary>
    /// Defines the type of the camera capture.
    /// </summary>
    public enum CameraCaptureType
    {
        /// <summary>
        /// Back camera.
        /// </summary>
        Back,

        /// <summary>
        /// Front camera.
        /// </summary>
        Front,
    }
}
