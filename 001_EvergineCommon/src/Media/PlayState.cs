namespace Evergine.Common.Media
{
    /// <summary>
    /// Here Playing is 0, while MusicState and VideoState put Paused at 0, so casting between these
    /// enums by number mixes up the states.
    /// </summary>
    public enum PlayState
    {
        /// <summary>
        /// The sound is currently playing.
        /// </summary>
        Playing,

        /// <summary>
        /// The sound is currently paused.
        /// </summary>
        Paused,

        /// <summary>
        /// The sound is currently stopped.
        /// </summary>
        Stopped,
    }
}
