using System;

namespace Evergine.Common.Input.Mouse
{
    /// <summary>
    /// Each button is one bit, so several held buttons combine, for example Left | Right = 5.
    /// </summary>
    [Flags]
    public enum MouseButtons
    {
        /// <summary>
        /// None is 0 and means no button is held.
        /// </summary>
        None = 0,
        /// <summary>
        /// The left moust button
        /// </summary>
        Left = 1 << 0,

        /// <summary>
        /// The middle mouse button
        /// </summary>
        Middle = 1 << 1,

        /// <summary>
        /// The right mouse button
        /// </summary>
        Right = 1 << 2,

        /// <summary>
        /// The first mouse button (usually "Back")
        /// </summary>
        XButton1 = 1 << 3,

        /// <summary>
        /// The second mouse button (usually "Forward")
        /// </summary>
        XButton2 = 1 << 4
    }
}
