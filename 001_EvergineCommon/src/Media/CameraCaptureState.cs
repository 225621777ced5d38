namespace Evergine.Common.Media
{
    /// <summary>
    /// Represetns a camera state.
    /// </summary>
    public enum CameraCaptureState
    {
        /// <summary>
        /// A preview on the screen.
        /// </summary>
        Preview,

        /// <summary>
        /// A recording is running.
        /// </summary>
        Recording,

        /// <summary>
        /// The camera is stopped.
        /// </summary>
        Stopped,
    }
}
