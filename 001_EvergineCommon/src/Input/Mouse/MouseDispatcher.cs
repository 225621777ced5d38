using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Input.Pointer;
using Evergine.Mathematics;

namespace Evergine.Common.Input.Mouse
{
    /// <summary>
    /// Defines a mouse handler.
    /// </summary>
    public abstract class MouseDispatcher : PointerDispatcher
    {
        /// <summary>
        /// Separate from the base pointer queue; mouse events are drained first and may enqueue
        /// pointer events for the same frame.
        /// </summary>
        private readonly Queue<MouseEventArgs> eventsQueue = new Queue<MouseEventArgs>();
        /// <summary>
        /// No release callback, so buttons are only tracked by state and nothing is removed on
        /// release.
        /// </summary>
        private readonly ButtonStateTracker<MouseButtons> buttonsStateTracker = new ButtonStateTracker<MouseButtons>(null);

        /// <summary>
        /// Gets the cursor type.
        /// </summary>
        public abstract CursorTypes CursorType { get; }

        /// <summary>
        /// Gets or sets a value indicating whether is mouse over.
        /// </summary>
        public bool IsMouseOver { get; private set; }

        /// <summary>
        /// Gets the position.
        /// </summary>
        public Point Position { get; private set; }

        /// <summary>
        /// Gets the position delta.
        /// </summary>
        public Point PositionDelta { get; private set; }

        /// <summary>
        /// Gets the scroll delta.
        /// </summary>
        public Point ScrollDelta { get; private set; }

        /// <summary>
        /// Gets the state.
        /// </summary>
        public MouseButtons State { get; private set; }

        /// <summary>
        /// Fired when the mouse enters the window.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseEnter;

        /// <summary>
        /// Fired when the mouse leaves the window.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseLeave;

        /// <summary>
        /// Fired when a mouse button is pressed.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> MouseButtonDown;

        /// <summary>
        /// Fired when a mouse button is released.
        /// </summary>
        public event EventHandler<MouseButtonEventArgs> MouseButtonUp;

        /// <summary>
        /// Fired when the mouse cursor moves.
        /// </summary>
        public event EventHandler<MouseEventArgs> MouseMove;

        /// <summary>
        /// Fired when mouse wheel is scrolled.
        /// </summary>
        public event EventHandler<MouseScrollEventArgs> MouseScroll;

        /// <summary>
        /// Every enum value, None included, is checked when resetting; the None check in
        /// HandleMouseButtonUp filters it out.
        /// </summary>
        private readonly MouseButtons[] allMouseButtons = Enum
            .GetValues(typeof(MouseButtons))
            .OfType<MouseButtons>()
            .ToArray();

        /// <summary>
        /// Initializes a new instance of the <see cref="MouseDispatcher"/> class.
        /// </summary>
        public MouseDispatcher()
        {
        }

        /// <summary>
        /// Sets the cursor type.
        /// </summary>
        /// <param name="cursorType">Cursor type.</param>
        /// <returns>true if the cursor type was set, else false.</returns>
        public abstract bool TrySetCursorType(CursorTypes cursorType);

        /// <summary>
        /// Reads the button state.
        /// </summary>
        /// <param name="button">Mouse button.</param>
        /// <returns>The <see cref="ButtonState"/>.</returns>
        public ButtonState ReadButtonState(MouseButtons button)
        {
            return this.buttonsStateTracker.ReadButtonState(button);
        }

        /// <summary>
        /// Determines whether is button is down.
        /// </summary>
        /// <param name="button">Mouse button to check.</param>
        /// <returns>true if the button is down, else false.</returns>
        public bool IsButtonDown(MouseButtons button)
        {
            return this.buttonsStateTracker.IsButtonDown(button);
        }

        /// <summary>
        /// Sets the position of the cursor.
        /// </summary>
        /// <param name="position">A <see cref="Point"/>.</param>
        /// <returns>true if the mouse cursor has been positioned correctly.</returns>
        public bool TrySetCursorPosition(Point position)
        {
            // Only a successful native move updates the model; on failure Position stays
            // unchanged.
            var result = this.NativeSetCursorPosition(position);

            if (result)
            {
                // Dispatched immediately rather than queued, so Position and PositionDelta change
                // at once and events fire outside the frame loop.
                this.DispatchMouseEvent(new MouseEventArgs() { Position = position });
            }

            return result;
        }

        /// <inheritdoc/>
        public override void DispatchEvents()
        {
            // Deltas are per frame: zeroed first, then summed over every queued event. Example:
            // moves of (2,0) then (3,1) give (5,1).
            this.PositionDelta = Point.Zero;
            this.ScrollDelta = Point.Zero;

            while (this.eventsQueue.Count > 0)
            {
                var newEvent = this.eventsQueue.Dequeue();
                // Button events here queue pointer events using the Position reached so far, so
                // ordering within the queue matters.
                this.DispatchMouseEvent(newEvent);
            }

            // Synchronize buttons state
            this.buttonsStateTracker.Commit();

            // Interprets mouse events as pointers
            base.DispatchEvents();
        }

        /// <summary>
        /// Handles mouse enter event.
        /// </summary>
        /// <param name="position">Mouse position.</param>
        protected void HandleMouseEnter(Point position)
        {
            var mouseEventArgs = new MouseEventArgs()
            {
                Position = position,
                IsEnter = true,
            };

            this.eventsQueue.Enqueue(mouseEventArgs);
        }

        /// <summary>
        /// Handles mouse leave event.
        /// </summary>
        /// <param name="position">Mouse position.</param>
        protected void HandleMouseLeave(Point position)
        {
            var mouseEventArgs = new MouseEventArgs()
            {
                Position = position,
                IsLeave = true,
            };

            // The queued leave is processed before the queued button ups, so MouseLeave fires
            // before the releases.
            this.eventsQueue.Enqueue(mouseEventArgs);

            // Releases all pointers
            this.ResetPointersStatus();
        }

        /// <summary>
        /// Handles mouse move event.
        /// </summary>
        /// <param name="position">Mouse position.</param>
        protected void HandleMouseMove(Point position)
        {
            var mouseEventArgs = new MouseEventArgs()
            {
                Position = position
            };

            this.eventsQueue.Enqueue(mouseEventArgs);
        }

        /// <summary>
        /// Handles mouse button down event.
        /// </summary>
        /// <param name="button">Mouse button.</param>
        protected void HandleMouseButtonDown(MouseButtons button)
        {
            // None carries no button bit, so it would raise an event with no button changed.
            if (button == MouseButtons.None)
            {
                return;
            }

            var mouseButtonsEventArgs = new MouseButtonEventArgs(button, true);
            this.eventsQueue.Enqueue(mouseButtonsEventArgs);
        }

        /// <summary>
        /// Handles mouse button up event.
        /// </summary>
        /// <param name="button">Mouse button.</param>
        protected void HandleMouseButtonUp(MouseButtons button)
        {
            if (button == MouseButtons.None)
            {
                return;
            }

            var mouseButtonsEventArgs = new MouseButtonEventArgs(button, false);
            this.eventsQueue.Enqueue(mouseButtonsEventArgs);
        }

        /// <summary>
        /// Handles mouse wheel event.
        /// </summary>
        /// <param name="direction">The wheel direction.</param>
        protected void HandleMouseScroll(MouseScrollDirections direction)
        {
            var eventArgs = new MouseScrollEventArgs(direction);
            this.eventsQueue.Enqueue(eventArgs);
        }

        /// <summary>
        /// Resets pontes status.
        /// </summary>
        protected override void ResetPointersStatus()
        {
            // Ups are only queued, so they fire on the next DispatchEvents after the leave event.
            foreach (var button in this.allMouseButtons)
            {
                // Only buttons still held get an up, so a second leave queues nothing again.
                if (this.buttonsStateTracker.ReadButtonState(button) == ButtonState.Pressed ||
                    this.buttonsStateTracker.ReadButtonState(button) == ButtonState.Pressing)
                {
                    this.HandleMouseButtonUp(button);
                }
            }
        }

        /// <summary>
        /// Sets the position of the cursor.
        /// </summary>
        /// <param name="position">Cursor position.</param>
        /// <returns>True if it was set, false otherwise.</returns>
        protected abstract bool NativeSetCursorPosition(Point position);

        /// <summary>
        /// Dispatchs the mouse event.
        /// </summary>
        /// <param name="e">The event.</param>
        private void DispatchMouseEvent(MouseEventArgs e)
        {
            if (e is MouseButtonEventArgs buttonEvent)
            {
                if (buttonEvent.IsPressed)
                {
                    // State is updated before raising so handlers see the new button set in
                    // args.State.
                    this.State |= buttonEvent.Button;
                    this.buttonsStateTracker.ButtonDown(buttonEvent.Button);
                    this.RaiseEvent(this.MouseButtonDown, buttonEvent);

                    if (buttonEvent.Button == MouseButtons.Left)
                    {
                        // Left button is reported as pointer 0 at the last known mouse position,
                        // not at a position from the button event.
                        this.HandlePointerDown(0, this.Position);
                    }
                }
                else
                {
                    this.State &= ~buttonEvent.Button;
                    this.buttonsStateTracker.ButtonUp(buttonEvent.Button);
                    this.RaiseEvent(this.MouseButtonUp, buttonEvent);

                    if (buttonEvent.Button == MouseButtons.Left)
                    {
                        // Pointer 0 is released at the current position; the base class drops it
                        // at its next Commit.
                        this.HandlePointerUp(0, this.Position);
                    }
                }
            }
            else if (e is MouseScrollEventArgs scrollEvent)
            {
                // Update the scroll delta
                this.ScrollDelta += scrollEvent.Delta;

                // RaiseEvent overwrites Position and State but leaves Delta and Direction as
                // built.
                this.RaiseEvent(this.MouseScroll, scrollEvent);
            }
            else if (e != null)
            {
                // Update position delta
                var positionDelta = e.Position - this.Position;
                // The delta is applied even for enter and leave, so jumps on re-entry count in
                // PositionDelta.
                this.Position += positionDelta;
                this.PositionDelta += positionDelta;

                if (e.IsLeave)
                {
                    this.IsMouseOver = false;
                    this.RaiseEvent(this.MouseLeave, e);
                }
                else if (e.IsEnter || !this.IsMouseOver)
                {
                    // First movement, which in some platforms indicates the mouse enter.
                    this.IsMouseOver = true;
                    this.RaiseEvent(this.MouseEnter, e);
                }
                else
                {
                    // A repeated position raises nothing.
                    if (positionDelta != Point.Zero)
                    {
                        this.RaiseEvent(this.MouseMove, e);

                        // Pointer moves are only produced while the left button is held, matching
                        // pointer 0 existing.
                        if ((this.State & MouseButtons.Left) != 0)
                        {
                            this.HandlePointerMove(0, this.Position);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Raises the event.
        /// </summary>
        /// <typeparam name="T">Event arguments type.</typeparam>
        /// <param name="handler">The event handler.</param>
        /// <param name="args">The event arguments.</param>
        private void RaiseEvent<T>(EventHandler<T> handler, T args)
            where T : MouseEventArgs
        {
            if (handler != null)
            {
                // Handlers always see the dispatcher's current Position and State, overwriting
                // what the args were built with.
                args.Position = this.Position;
                args.State = this.State;
                handler(this, args);
            }
        }
    }
}
