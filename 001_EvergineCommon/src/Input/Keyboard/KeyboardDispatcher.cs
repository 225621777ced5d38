/*
 * Queues key and character input from a platform surface and replays it once per frame. Derived
 * surfaces call the protected Handle methods; DispatchEvents raises KeyDown, KeyUp and KeyChar in
 * arrival order and feeds a ButtonStateTracker, then commits it. ReadKeyState and IsKeyDown read
 * the tracker, so they reflect only events already dispatched.
 */
using System;
using System.Collections.Generic;

namespace Evergine.Common.Input.Keyboard
{
    /// <summary>
    /// Turns the key events of a surface into per-frame key states and events. A platform
    /// surface queues events with the Handle methods; <see cref="DispatchEvents"/> applies them
    /// once per frame.
    /// </summary>
    public abstract class KeyboardDispatcher
    {
        /// <summary>
        /// No release callback is passed, so a key just stops being tracked after Releasing.
        /// </summary>
        private readonly ButtonStateTracker<Keys> keysStateTracker = new ButtonStateTracker<Keys>(null);
        /// <summary>
        /// Downs and ups share one queue so their relative order survives; characters are queued
        /// apart and raised after all key events.
        /// </summary>
        private readonly Queue<(Keys Key, bool IsDown)> keyEvents = new Queue<(Keys, bool)>();
        private readonly Queue<char> charEvents = new Queue<char>();

        public event EventHandler<KeyEventArgs> KeyDown;

        public event EventHandler<KeyEventArgs> KeyUp;

        public event EventHandler<KeyCharEventArgs> KeyChar;

        public ButtonState ReadKeyState(Keys key)
        {
            return this.keysStateTracker.ReadButtonState(key);
        }

        public bool IsKeyDown(Keys key)
        {
            return this.keysStateTracker.IsButtonDown(key);
        }

        /// <summary>
        /// Raises the queued events in arrival order and updates the key states.
        /// </summary>
        public virtual void DispatchEvents()
        {
            // Each event reaches the tracker before its handlers run, but tracker states change
            // only on Commit, so a handler calling IsKeyDown still sees the previous frame's
            // state.
            while (this.keyEvents.Count > 0)
            {
                var (key, isDown) = this.keyEvents.Dequeue();
                if (isDown)
                {
                    this.keysStateTracker.ButtonDown(key);
                    this.KeyDown?.Invoke(this, new KeyEventArgs(key));
                }
                else
                {
                    this.keysStateTracker.ButtonUp(key);
                    this.KeyUp?.Invoke(this, new KeyEventArgs(key));
                }
            }

            while (this.charEvents.Count > 0)
            {
                this.KeyChar?.Invoke(this, new KeyCharEventArgs(this.charEvents.Dequeue()));
            }

            // Commit comes last, so a key pressed and released within one frame reads Pressing now
            // and Releasing after the next dispatch.
            this.keysStateTracker.Commit();
        }

        protected void HandleKeyDown(Keys key)
        {
            // Only queues; states and events change at the next DispatchEvents.
            this.keyEvents.Enqueue((key, true));
        }

        protected void HandleKeyUp(Keys key)
        {
            this.keyEvents.Enqueue((key, false));
        }

        protected void HandleKeyChar(char character)
        {
            this.charEvents.Enqueue(character);
        }
    }

    public class KeyEventArgs : EventArgs
    {
        public readonly Keys Key;

        public KeyEventArgs(Keys key)
        {
            this.Key = key;
        }
    }

    public class KeyCharEventArgs : EventArgs
    {
        public readonly char Character;

        public KeyCharEventArgs(char character)
        {
            this.Character = character;
        }
    }

    /// <summary>
    /// An on-screen keyboard of the platform.
    /// </summary>
    public interface ISoftwareKeyboardProvider
    {
        event EventHandler<Keys> OnKeyPressed;

        event EventHandler OnKeyboardClosed;

        void Show();

        void Hide();
    }
}
