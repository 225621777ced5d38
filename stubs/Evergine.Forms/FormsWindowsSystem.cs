// Working replacement: a windows system on Windows Forms; it makes the windows and runs the frame loop until they are closed.
using System;
using System.Collections.Generic;
using System.Linq;
using Evergine.Common.Graphics;

namespace Evergine.Forms
{
    /// <summary>
    /// Windows system on Windows Forms. <see cref="Run"/> shows the windows, calls the load action
    /// once, then pumps the window messages and calls the render callback until every window is
    /// closed (by the user or by <see cref="System.Windows.Forms.Application.Exit()"/>).
    /// </summary>
    public class FormsWindowsSystem : WindowsSystem
    {
        private readonly List<FormsWindow> windows = new List<FormsWindow>();

        public override Window CreateWindow(string title, uint width, uint height, bool isFullScreen = false)
        {
            var window = new FormsWindow(title, width, height, isFullScreen);
            this.windows.Add(window);
            return window;
        }

        public override void Run(Action loadAction, Action renderCallback)
        {
            foreach (var window in this.windows)
            {
                window.NativeWindow.Show();
            }

            loadAction?.Invoke();

            while (this.windows.Any(w => !w.IsClosed))
            {
                System.Windows.Forms.Application.DoEvents();
                if (this.windows.Any(w => !w.IsClosed))
                {
                    renderCallback?.Invoke();
                }
            }
        }

        public override void Dispose()
        {
            foreach (var window in this.windows)
            {
                window.Dispose();
            }

            this.windows.Clear();
        }
    }
}
