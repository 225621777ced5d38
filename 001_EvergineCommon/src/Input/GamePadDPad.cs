namespace Evergine.Common.Input
{
    /// <summary>
    ///  Gamepad direction pad state.
    /// </summary>
    /// <remarks>
    /// Values will be ButtonState.Released when up and ButtonState.Pressed when down.
    /// </remarks>
    public struct GamePadDPad
    {
        /// <summary>
        /// D-pad Up.
        /// </summary>
        public ButtonState Up;

        /// <summary>
        /// D-Pad Right.
        /// </summary>
        public ButtonState Right;

        /// <summary>
        /// D-pad Down.
        /// </summary>
        public ButtonState Down;

        /// <summary>
        /// D-pad Left.
        /// </summary>
        public ButtonState Left;
    }
}
