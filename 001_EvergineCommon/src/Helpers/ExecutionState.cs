namespace Evergine.Common.Helpers
{
    /// <summary>
    /// Indicates the current <see cref="IPausable"/> state.
    /// </summary>
    public enum ExecutionState
    {
        /// <summary>
        /// The object is not initialized.
        /// </summary>
        NonInitialized = -1,

        /// <summary>
        /// The object is running.
        /// </summary>
        Running = 0,

        /// <summary>
        /// The object is paused.
        /// </summary>
        Paused = 1,
    }
}
