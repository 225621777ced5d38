namespace Evergine.Common.Media
{
    /// <summary>
    /// Defines the state of a music.
    /// </summary>
    public enum MusicState
    {
        /// <summary>
        /// The music is paused.
        /// </summary>
        Paused,

        /// <summary>
        /// The music is playing now.
        /// </summary>
        Playing,

        /// <summary>
        /// The music is stopped.
        /// </summary>
        Stopped,
    }
}
