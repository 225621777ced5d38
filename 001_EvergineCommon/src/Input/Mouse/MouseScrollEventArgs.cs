using Evergine.Mathematics;

namespace Evergine.Common.Input.Mouse
{
    /// <summary>
    /// Storees event args for mouse wheel events.
    /// </summary>
    public class MouseScrollEventArgs : MouseEventArgs
    {
        /// <summary>
        /// Gets the direction.
        /// </summary>
        public MouseScrollDirections Direction { get; private set; }

        /// <summary>
        /// Gets the delta.
        /// </summary>
        public Point Delta { get; private set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseScrollEventArgs"/> class.
        /// </summary>
        /// <param name="direction">The direction.</param>
        public MouseScrollEventArgs(MouseScrollDirections direction)
        {
            this.Direction = direction;

            // Example: Up gives (0,1) and Down gives (0,-1); two Ups in one frame sum to a
            // ScrollDelta of (0,2).
            if (direction == MouseScrollDirections.Up)
            {
                this.Delta = new Point(0, 1);
            }
            else if (direction == MouseScrollDirections.Down)
            {
                this.Delta = new Point(0, -1);
            }
            else if (direction == MouseScrollDirections.Right)
            {
                this.Delta = new Point(1, 0);
            }
            else
            {
                this.Delta = new Point(-1, 0);
            }
        }
    }
}
