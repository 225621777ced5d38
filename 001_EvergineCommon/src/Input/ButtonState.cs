using System;

namespace Evergine.Common.Input
{
    /// <summary>
    /// Representes the different input keyboard button states.
    /// </summary>
    [Flags]
    public enum ButtonState
    {
        /// <summary>
        /// None button state.
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Key was down during the previous frame and is released in the current frame.
        /// </summary>
        Released = (1 << 0),

        /// <summary>
        /// Key went previously from Released to Pressed.
        /// </summary>
        Pressing = (1 << 1),

        /// <summary>
        /// Key is down in the previous and current frames.
        /// </summary>
        Pressed = (1 << 2),

        /// <summary>
        /// Key went previously from Press to Released.
        /// </summary>
        Releasing = (1 << 3),
    }
}
