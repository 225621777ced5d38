namespace Evergine.Common.Helpers
{
    /// <summary>
    /// Represents an object whose state may be paused and resumed.
    /// </summary>
    public interface IPausable
    {
        /// <summary>
        /// Gets an <see cref="ExecutionState"/> value in which
        /// the object is.
        /// </summary>
        ExecutionState State
        {
            // State has a public setter, so callers can change it without going through
            // Initialize, Pause or Resume.
            get;
            set;
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        void Initialize();

        /// <summary>
        /// Pauses this instance.
        /// </summary>
        void Pause();

        /// <summary>
        /// Resumes this instance.
        /// </summary>
        void Resume();
    }
}
