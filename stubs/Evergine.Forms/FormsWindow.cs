// Working replacement: a window on a Windows Forms Form; its size, surface info and input go to the engine.
using System;
using System.Windows.Forms;
using Evergine.Common.Graphics;
using Evergine.Common.Input.Keyboard;
using Evergine.Common.Input.Mouse;
using Evergine.Common.Input.Pointer;

namespace Evergine.Forms
{
    /// <summary>
    /// A window backed by a <see cref="Form"/>. Width and height are the client area; resizes and
    /// handle changes are raised to the surface listeners, mouse and keyboard input is queued on
    /// the dispatchers.
    /// </summary>
    public class FormsWindow : Window
    {
        private readonly FormsKeyboardDispatcher keyboardDispatcher;
        private readonly FormsMouseDispatcher mouseDispatcher;
        private readonly FormsTouchDispatcher touchDispatcher;

        public FormsWindow(string title, uint width, uint height, bool isFullScreen = false)
        {
            this.NativeWindow = new Form
            {
                Text = title,
                ClientSize = new System.Drawing.Size((int)width, (int)height),
                StartPosition = FormStartPosition.CenterScreen,
                KeyPreview = true,
            };

            if (isFullScreen)
            {
                this.NativeWindow.FormBorderStyle = FormBorderStyle.None;
                this.NativeWindow.WindowState = FormWindowState.Maximized;
            }

            this.keyboardDispatcher = new FormsKeyboardDispatcher(this.NativeWindow);
            this.mouseDispatcher = new FormsMouseDispatcher(this.NativeWindow);
            this.touchDispatcher = new FormsTouchDispatcher();

            this.NativeWindow.ClientSizeChanged += (s, e) => this.RaiseScreenSizeChanged(this.Width, this.Height);
            this.NativeWindow.HandleCreated += (s, e) => this.RaiseSurfaceInfoChanged(this.SurfaceInfo);
            this.NativeWindow.FormClosed += (s, e) => this.IsClosed = true;
            this.NativeWindow.Disposed += (s, e) => this.IsClosed = true;
        }

        /// <summary>
        /// Gets the form of the window.
        /// </summary>
        public Form NativeWindow { get; }

        /// <summary>
        /// Gets a value indicating whether the form was closed.
        /// </summary>
        public bool IsClosed { get; private set; }

        public override uint Width => (uint)Math.Max(0, this.NativeWindow.ClientSize.Width);

        public override uint Height => (uint)Math.Max(0, this.NativeWindow.ClientSize.Height);

        public override SurfaceInfo SurfaceInfo => new SurfaceInfo
        {
            Type = SurfaceTypes.Win32,
            Window = this.NativeWindow.Handle,
        };

        public override KeyboardDispatcher KeyboardDispatcher => this.keyboardDispatcher;

        public override MouseDispatcher MouseDispatcher => this.mouseDispatcher;

        public override PointerDispatcher TouchDispatcher => this.touchDispatcher;

        public override void Dispose()
        {
            if (!this.NativeWindow.IsDisposed)
            {
                this.NativeWindow.Dispose();
            }
        }
    }

    /// <summary>
    /// Queues the form's key events. Key codes are the same virtual-key numbers on both sides;
    /// the generic Shift/Control/Alt codes become the left keys.
    /// </summary>
    public class FormsKeyboardDispatcher : KeyboardDispatcher
    {
        public FormsKeyboardDispatcher(Form form)
        {
            form.KeyDown += (s, e) => this.Map(e.KeyCode, this.HandleKeyDown);
            form.KeyUp += (s, e) => this.Map(e.KeyCode, this.HandleKeyUp);
            form.KeyPress += (s, e) => this.HandleKeyChar(e.KeyChar);
        }

        private void Map(System.Windows.Forms.Keys keyCode, Action<Evergine.Common.Input.Keyboard.Keys> handle)
        {
            Evergine.Common.Input.Keyboard.Keys key;
            switch (keyCode)
            {
                case System.Windows.Forms.Keys.ShiftKey:
                    key = Evergine.Common.Input.Keyboard.Keys.LeftShift;
                    break;
                case System.Windows.Forms.Keys.ControlKey:
                    key = Evergine.Common.Input.Keyboard.Keys.LeftControl;
                    break;
                case System.Windows.Forms.Keys.Menu:
                    key = Evergine.Common.Input.Keyboard.Keys.LeftAlt;
                    break;
                default:
                    key = (Evergine.Common.Input.Keyboard.Keys)(int)keyCode;
                    break;
            }

            if (Enum.IsDefined(typeof(Evergine.Common.Input.Keyboard.Keys), key) && key != Evergine.Common.Input.Keyboard.Keys.None)
            {
                handle(key);
            }
        }
    }

    /// <summary>
    /// Queues the form's mouse events (client coordinates) and sets its cursor.
    /// </summary>
    public class FormsMouseDispatcher : MouseDispatcher
    {
        private readonly Form form;
        private CursorTypes cursorType = CursorTypes.Arrow;

        public FormsMouseDispatcher(Form form)
        {
            this.form = form;
            form.MouseEnter += (s, e) => this.HandleMouseEnter(this.ClientPosition());
            form.MouseLeave += (s, e) => this.HandleMouseLeave(this.ClientPosition());
            form.MouseMove += (s, e) => this.HandleMouseMove(new Evergine.Mathematics.Point(e.X, e.Y));
            form.MouseDown += (s, e) => this.HandleMouseButtonDown(ToButton(e.Button));
            form.MouseUp += (s, e) => this.HandleMouseButtonUp(ToButton(e.Button));
            form.MouseWheel += (s, e) =>
            {
                if (e.Delta != 0)
                {
                    this.HandleMouseScroll(e.Delta > 0 ? MouseScrollDirections.Up : MouseScrollDirections.Down);
                }
            };
        }

        public override CursorTypes CursorType => this.cursorType;

        public override bool TrySetCursorType(CursorTypes cursorType)
        {
            Cursor cursor;
            switch (cursorType)
            {
                case CursorTypes.Arrow: cursor = Cursors.Arrow; break;
                case CursorTypes.IBeam: cursor = Cursors.IBeam; break;
                case CursorTypes.Wait: cursor = Cursors.WaitCursor; break;
                case CursorTypes.WaitArrow: cursor = Cursors.AppStarting; break;
                case CursorTypes.Crosshair: cursor = Cursors.Cross; break;
                case CursorTypes.Sizing: cursor = Cursors.SizeAll; break;
                case CursorTypes.No: cursor = Cursors.No; break;
                case CursorTypes.Hand: cursor = Cursors.Hand; break;
                default: return false;
            }

            this.form.Cursor = cursor;
            this.cursorType = cursorType;
            return true;
        }

        protected override bool NativeSetCursorPosition(Evergine.Mathematics.Point position)
        {
            Cursor.Position = this.form.PointToScreen(new System.Drawing.Point(position.X, position.Y));
            return true;
        }

        private Evergine.Mathematics.Point ClientPosition()
        {
            var point = this.form.PointToClient(Cursor.Position);
            return new Evergine.Mathematics.Point(point.X, point.Y);
        }

        private static Evergine.Common.Input.Mouse.MouseButtons ToButton(System.Windows.Forms.MouseButtons button)
        {
            switch (button)
            {
                case System.Windows.Forms.MouseButtons.Left: return Evergine.Common.Input.Mouse.MouseButtons.Left;
                case System.Windows.Forms.MouseButtons.Middle: return Evergine.Common.Input.Mouse.MouseButtons.Middle;
                case System.Windows.Forms.MouseButtons.Right: return Evergine.Common.Input.Mouse.MouseButtons.Right;
                case System.Windows.Forms.MouseButtons.XButton1: return Evergine.Common.Input.Mouse.MouseButtons.XButton1;
                case System.Windows.Forms.MouseButtons.XButton2: return Evergine.Common.Input.Mouse.MouseButtons.XButton2;
                default: return Evergine.Common.Input.Mouse.MouseButtons.None;
            }
        }
    }

    /// <summary>
    /// A form gives no touch input: the pointer dispatcher stays empty.
    /// </summary>
    public class FormsTouchDispatcher : PointerDispatcher
    {
    }
}
