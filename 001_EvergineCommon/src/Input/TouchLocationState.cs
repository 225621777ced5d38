namespace Evergine.Common.Input
{
    /// <summary>
    /// Defines the state of a touch location.
    /// </summary>
    public enum TouchLocationState
    {
        /// <summary>
        /// The location of the touch is invalid.
        /// </summary>
        Invalid,

        /// <summary>
        /// The location has been released.
        /// </summary>
        Release,

        /// <summary>
        /// The location has been pressed (first time).
        /// </summary>
        Pressed,

        /// <summary>
        /// The location has been moved in a pressed state.
        /// </summary>
        Moved
    }
}
