using System;

namespace Evergine.Common.Input
{
    /// <summary>
    /// Represents the input registry service.
    /// </summary>
    public interface IInput : IDisposable
    {
        /// <summary>
        /// Gets the state of the keyboard.
        /// </summary>
        /// <returns>Returns the keyboard state.</returns>
        KeyboardState KeyboardGetState();

        /// <summary>
        /// Gets the state of the mouse.
        /// </summary>
        /// <returns>The mouse state.</returns>
        MouseState MouseGetState();

        /// <summary>
        /// Gets the state of a gamePad corresponding to the specified playerIndex.
        /// </summary>
        /// <param name="playerIndex">The playerIndex.</param>
        /// <returns>The gamePad state for the specified playerIndex.</returns>
        GamePadState GamePadGetState(PlayerIndex playerIndex);

        /// <summary>
        /// Sets the vibration motor speeds on a game pad.
        /// </summary>
        /// <param name="playerIndex">The playerIndex.</param>
        /// <param name="leftMotor"> Defines the value for the big motor, ranging from 0.0f (off) to 1.0f (full speed).</param>
        /// <param name="rightMotor">Defines the value for the small motor, ranging from 0.0f (off) to 1.0f (full speed).</param>
        /// <param name="leftTrigger">Defines the value for the big motor left trigger, ranging from 0.0f (off) to 1.0f (full speed).</param>
        /// <param name="rightTrigger">Defines the value for the small motor right trigger, ranging from 0.0f (off) to 1.0f (full speed).</param>
        /// <returns><c>true</c> if the vibration worked; otherwise, <c>false</c>.</returns>
        bool SetGamePadGetVibration(PlayerIndex playerIndex, float leftMotor, float leftTrigger, float rightMotor, float rightTrigger);

        /// <summary>
        /// Returns a new touch panel state instance.
        /// </summary>
        /// <param name="state">The touch state.</param>
        void TouchPanelGetState(ref TouchPanelState state);
    }
}
