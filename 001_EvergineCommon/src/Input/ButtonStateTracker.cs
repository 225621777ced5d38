using System;
using System.Collections.Generic;

namespace Evergine.Common.Input
{
    /// <summary>
    /// Tracks the state of a set of buttons from down and up events. Events take effect on
    /// <see cref="Commit"/>, once per frame: a button goes Pressing, Pressed, Releasing, then
    /// Released, when it stops being tracked and the release callback runs. A down and an up in
    /// the same frame give Pressing now and Releasing on the next commit.
    /// </summary>
    /// <typeparam name="T">The button identifier.</typeparam>
    public class ButtonStateTracker<T>
    {
        private readonly Action<T> releasedCallback;
        private readonly Dictionary<T, ButtonState> states = new Dictionary<T, ButtonState>();
        private readonly List<T> pendingDowns = new List<T>();
        private readonly List<T> pendingUps = new List<T>();
        private readonly List<T> deferredUps = new List<T>();
        private readonly List<T> keys = new List<T>();

        public ButtonStateTracker(Action<T> releasedCallback)
        {
            this.releasedCallback = releasedCallback;
        }

        public void ButtonDown(T button)
        {
            this.pendingUps.Remove(button);
            if (!this.pendingDowns.Contains(button))
            {
                this.pendingDowns.Add(button);
            }
        }

        public void ButtonUp(T button)
        {
            if (!this.pendingUps.Contains(button))
            {
                this.pendingUps.Add(button);
            }
        }

        public ButtonState ReadButtonState(T button)
        {
            return this.states.TryGetValue(button, out var state) ? state : ButtonState.Released;
        }

        public bool IsButtonDown(T button)
        {
            var state = this.ReadButtonState(button);
            return state == ButtonState.Pressing || state == ButtonState.Pressed;
        }

        /// <summary>
        /// Applies the events received since the previous commit.
        /// </summary>
        public void Commit()
        {
            var ups = new List<T>(this.deferredUps);
            this.deferredUps.Clear();
            foreach (var up in this.pendingUps)
            {
                if (!ups.Contains(up))
                {
                    ups.Add(up);
                }
            }

            this.pendingUps.Clear();

            this.keys.Clear();
            this.keys.AddRange(this.states.Keys);
            foreach (var button in this.keys)
            {
                var state = this.states[button];
                bool down = this.pendingDowns.Remove(button);
                bool up = ups.Remove(button);
                switch (state)
                {
                    case ButtonState.Pressing:
                    case ButtonState.Pressed:
                        this.states[button] = up ? ButtonState.Releasing : ButtonState.Pressed;
                        break;
                    case ButtonState.Releasing:
                        if (down)
                        {
                            this.states[button] = ButtonState.Pressing;
                            if (up)
                            {
                                this.deferredUps.Add(button);
                            }
                        }
                        else
                        {
                            this.states.Remove(button);
                            this.releasedCallback?.Invoke(button);
                        }

                        break;
                }
            }

            foreach (var button in this.pendingDowns)
            {
                this.states[button] = ButtonState.Pressing;
                if (ups.Remove(button))
                {
                    this.deferredUps.Add(button);
                }
            }

            this.pendingDowns.Clear();
        }
    }
}
