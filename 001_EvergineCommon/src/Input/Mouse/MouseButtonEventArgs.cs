namespace Evergine.Common.Input.Mouse
{
    /// <summary>
    /// Storees event args for mouse events.
    /// </summary>
    public class MouseButtonEventArgs : MouseEventArgs
    {
        /// <summary>
        /// Gets the button.
        /// </summary>
        public MouseButtons Button { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the button is pressed.
        /// </summary>
        public bool IsPressed { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseButtonEventArgs"/> class.
        /// </summary>
        /// <param name="button">The mouse button.</param>
        /// <param name="isPressed">Determines if the button is pressed.</param>
        public MouseButtonEventArgs(MouseButtons button, bool isPressed)
        {
            // Position and State are left unset here; RaiseEvent fills them from the dispatcher
            // before handlers run.
            this.Button = button;
            // True routes the event to the down path, false to the up path in DispatchMouseEvent.
            this.IsPressed = isPressed;
        }
    }
}
