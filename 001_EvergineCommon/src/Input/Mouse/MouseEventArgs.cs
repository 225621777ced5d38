using System;
using Evergine.Mathematics;

namespace Evergine.Common.Input.Mouse
{
    /// <summary>
    /// Storees event args for mouse events.
    /// </summary>
    public class MouseEventArgs : EventArgs
    {
        /// <summary>
        /// Gets the position.
        /// </summary>
        public Point Position { get; internal set; }

        /// <summary>
        /// Gets the mouse state.
        /// </summary>
        public MouseButtons State { get; internal set; }

        /// <summary>
        /// Gets a value indicating whether mouse enter action is triggered.
        /// </summary>
        internal bool IsEnter { get; set; }

        /// <summary>
        /// Gets a value indicating whether mouse leave action is triggered.
        /// </summary>
        internal bool IsLeave { get; set; }
    }
}
