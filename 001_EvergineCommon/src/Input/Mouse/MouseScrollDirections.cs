namespace Evergine.Common.Input.Mouse
{
    /// <summary>
    /// Up is 0, so a zeroed value reads as Up.
    /// </summary>
    public enum MouseScrollDirections
    {
        /// <summary>
        /// Scroll Up
        /// </summary>
        Up,

        /// <summary>
        /// Scroll Down
        /// </summary>
        Down,

        /// <summary>
        /// Scroll Left
        /// </summary>
        Left,

        /// <summary>
        /// Scroll Right
        /// </summary>
        Right
    }
}
