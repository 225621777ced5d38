namespace Evergine.Common.Media
{
    /// <summary>
    /// Specifies of the state of the VideoPlayer.
    /// </summary>
    public enum VideoState
    {
        /// <summary>
        /// The play is paused.
        /// </summary>
        Paused,

        /// <summary>
        /// The play is currently playing.
        /// </summary>
        Playing,

        /// <summary>
        /// The play is currently stopped.
        /// </summary>
        Stopped,
    }
}
