namespace Evergine.Common.Input
{
    /// <summary>
    /// Represents the state of each gamepad buttons.
    /// </summary>
    /// <remarks>
    /// Values will be ButtonStates.Released when up and ButtonStates.Pressed when down.
    /// </remarks>
    public struct GamePadButtons
    {
        /// <summary>
        /// Button A.
        /// </summary>
        public ButtonState A;

        /// <summary>
        /// Button B.
        /// </summary>
        public ButtonState B;

        /// <summary>
        /// Button X.
        /// </summary>
        public ButtonState X;

        /// <summary>
        /// Button Y.
        /// </summary>
        public ButtonState Y;

        /// <summary>
        /// Left Stick for XBOX, Left Thumbstick for PS3.
        /// </summary>
        public ButtonState LeftStick;

        /// <summary>
        /// Right Stick for XBOX, Right Thumbstick for PS3.
        /// </summary>
        public ButtonState RightStick;

        /// <summary>
        /// Left bumper.
        /// </summary>
        public ButtonState LeftShoulder;

        /// <summary>
        /// Right bumper.
        /// </summary>
        public ButtonState RightShoulder;

        /// <summary>
        /// Select for XBOX, Share for PS3.
        /// </summary>
        public ButtonState Back;

        /// <summary>
        /// Start for XBOX, Options for PS3
        /// </summary>
        public ButtonState Start;
    }
}
