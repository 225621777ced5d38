using System;
using System.Collections.Generic;
using Evergine.Common.Input.Keyboard;
using Evergine.Mathematics;

namespace Evergine.Common.Input
{
    /// <summary>
    /// A snapshot of the keyboard: the state of each key.
    /// </summary>
    public struct KeyboardState
    {
        private Dictionary<Keys, ButtonState> keys;

        public ButtonState this[Keys key]
        {
            get => this.keys != null && this.keys.TryGetValue(key, out var state) ? state : ButtonState.Released;
            set => (this.keys ??= new Dictionary<Keys, ButtonState>())[key] = value;
        }

        public bool IsKeyPressed(Keys key) => this[key] == ButtonState.Pressed || this[key] == ButtonState.Pressing;

        public bool IsKeyReleased(Keys key) => !this.IsKeyPressed(key);
    }

    /// <summary>
    /// A snapshot of the mouse.
    /// </summary>
    public struct MouseState
    {
        public int X;
        public int Y;
        public int Wheel;
        public ButtonState LeftButton;
        public ButtonState MiddleButton;
        public ButtonState RightButton;
        public bool IsConnected;
    }

    /// <summary>
    /// A snapshot of a game pad.
    /// </summary>
    public struct GamePadState
    {
        public bool IsConnected;
        public GamePadButtons Buttons;
        public GamePadDPad DPad;
        public GamePadThumbSticks ThumbSticks;
        public GamePadTriggers Triggers;
    }

    /// <summary>
    /// One touch: its id, state and position.
    /// </summary>
    public struct TouchLocation
    {
        public int Id;
        public TouchLocationState State;
        public Vector2 Position;
        public bool IsNew;
    }

    /// <summary>
    /// A snapshot of the touch panel: the touches down now.
    /// </summary>
    public struct TouchPanelState
    {
        public bool IsConnected;
        public List<TouchLocation> Touches;

        public int Count => this.Touches?.Count ?? 0;

        public void AddTouchLocation(int id, TouchLocationState state, float x, float y, bool isNew = false)
        {
            (this.Touches ??= new List<TouchLocation>()).Add(new TouchLocation { Id = id, State = state, Position = new Vector2(x, y), IsNew = isNew });
        }

        public void Clear()
        {
            this.Touches?.Clear();
        }
    }
}
