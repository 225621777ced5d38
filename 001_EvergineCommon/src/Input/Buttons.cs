namespace Evergine.Common.Input
{
    /// <summary>
    /// Gamepad buttons.
    /// </summary>
    public enum Buttons
    {
        /// <summary>
        /// D-pad Up.
        /// </summary>
        Up,

        /// <summary>
        /// D-Pad Right.
        /// </summary>
        Right,

        /// <summary>
        /// D-pad Down.
        /// </summary>
        Down,

        /// <summary>
        /// D-pad Left.
        /// </summary>
        Left,

        /// <summary>
        /// Button A.
        /// </summary>
        A,

        /// <summary>
        /// Button B.
        /// </summary>
        B,

        /// <summary>
        /// Button X.
        /// </summary>
        X,

        /// <summary>
        /// Button Y.
        /// </summary>
        Y,

        /// <summary>
        /// Left Stick for XBOX, Left Thumbstick for PS3.
        /// </summary>
        LeftStick,

        /// <summary>
        /// Right Stick for XBOX, Right Thumbstick for PS3.
        /// </summary>
        RightStick,

        /// <summary>
        /// Left bumper.
        /// </summary>
        LefShoulder,

        /// <summary>
        /// Right bumper.
        /// </summary>
        RightShoulder,

        /// <summary>
        /// Select for XBOX, Share for PS3.
        /// </summary>
        Back,

        /// <summary>
        /// Start for XBOX, Options for PS3
        /// </summary>
        Start,

        /// <summary>
        /// Left trigger.
        /// </summary>
        LeftTrigger,

        /// <summary>
        /// Right Trigger.
        /// </summary>
        RightTrigger,

        /// <summary>
        /// Left stick is pressed down.
        /// </summary>
        LeftThumbstickDown,

        /// <summary>
        /// Left stick is pressed left.
        /// </summary>
        LeftThumbstickLeft,

        /// <summary>
        /// Left stick is pressed right.
        /// </summary>
        LeftThumbstickRight,

        /// <summary>
        /// Left stick is pressed up.
        /// </summary>
        LeftThumbstickUp,

        /// <summary>
        /// Right stick is pressed down.
        /// </summary>
        RightThumbstickDown,

        /// <summary>
        /// Right stick is pressed left.
        /// </summary>
        RightThumbstickLeft,

        /// <summary>
        /// Right stick is pressed right.
        /// </summary>
        RightThumbstickRight,

        /// <summary>
        /// Right stick is pressed up.
        /// </summary>
        RightThumbstickUp,
    }
}
