namespace Evergine.Framework.Threading
{
    /// <summary>
    /// The state of a scheduled work.
    /// </summary>
    public enum WorkState
    {
        /// <summary>
        /// Not scheduled.
        /// </summary>
        Idle,

        /// <summary>
        /// Waiting in the queue.
        /// </summary>
        InQueue,

        /// <summary>
        /// Being executed.
        /// </summary>
        InProgress,

        /// <summary>
        /// Finished.
        /// </summary>
        Completed,
    }
}
