using System;
using Evergine.Common.Helpers;
using Evergine.Common.Input.Keyboard;
using Evergine.Common.Input.Mouse;
using Evergine.Common.Input.Pointer;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// A drawable area of the platform (a window or a control) with its input dispatchers.
    /// </summary>
    public abstract class Surface : IDisposable
    {
        public event EventHandler<SurfaceInfo> OnSurfaceInfoChanged;

        public event EventHandler<SizeEventArgs> OnScreenSizeChanged;

        public abstract uint Width { get; }

        public abstract uint Height { get; }

        public abstract SurfaceInfo SurfaceInfo { get; }

        public abstract KeyboardDispatcher KeyboardDispatcher { get; }

        public abstract MouseDispatcher MouseDispatcher { get; }

        public abstract PointerDispatcher TouchDispatcher { get; }

        protected void RaiseSurfaceInfoChanged(SurfaceInfo surfaceInfo)
        {
            this.OnSurfaceInfoChanged?.Invoke(this, surfaceInfo);
        }

        protected void RaiseScreenSizeChanged(uint width, uint height)
        {
            this.OnScreenSizeChanged?.Invoke(this, new SizeEventArgs(width, height));
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// A top-level window surface.
    /// </summary>
    public abstract class Window : Surface
    {
    }

    /// <summary>
    /// The window system of a platform: creates windows and runs the main loop.
    /// </summary>
    public abstract class WindowsSystem : IDisposable
    {
        public abstract Window CreateWindow(string title, uint width, uint height, bool isFullScreen = false);

        /// <summary>
        /// Calls <paramref name="loadAction"/> once, then <paramref name="renderCallback"/> every
        /// frame until the windows close.
        /// </summary>
        public abstract void Run(Action loadAction, Action renderCallback);

        public abstract void Dispose();
    }
}
