using Evergine.Common.Input.Keyboard;
using System;

namespace Evergine.Framework.Services
{
    /// <summary>
    /// Base service that manages a software keyboard.
    /// </summary>
    public abstract class SoftwareKeyboardService : Service
    {
        /// <summary>
        /// When no provider is bound, the field stays null and both requests do nothing.
        /// </summary>
        [BindService(false)]
        private ISoftwareKeyboardProvider softwareKeyboardProvider;

        /// <summary>
        /// Requests to show the software keyboard.
        /// </summary>
        public void RequestShow()
        {
            if (this.softwareKeyboardProvider != null)
            {
                // Handlers are attached before Show so that a key press or close raised during
                // showing is still forwarded. At most one subscription is kept, which RequestHide
                // removes.
                this.softwareKeyboardProvider.OnKeyboardClosed -= this.ActiveSoftwareKeyboardProvider_OnKeyboardClosed;
                this.softwareKeyboardProvider.OnKeyPressed -= this.ActiveSoftwareKeyboardProvider_OnKeyPressed;
                this.softwareKeyboardProvider.OnKeyboardClosed += this.ActiveSoftwareKeyboardProvider_OnKeyboardClosed;
                this.softwareKeyboardProvider.OnKeyPressed += this.ActiveSoftwareKeyboardProvider_OnKeyPressed;
                this.softwareKeyboardProvider.Show();
            }
        }

        /// <summary>
        /// Requests to hide the software keyboard.
        /// </summary>
        public void RequestHide()
        {
            if (this.softwareKeyboardProvider != null)
            {
                // Unsubscribing before Hide means a close event raised by hiding no longer reaches
                // OnSoftwareKeyboardClosed.
                this.softwareKeyboardProvider.OnKeyboardClosed -= this.ActiveSoftwareKeyboardProvider_OnKeyboardClosed;
                this.softwareKeyboardProvider.OnKeyPressed -= this.ActiveSoftwareKeyboardProvider_OnKeyPressed;
                this.softwareKeyboardProvider.Hide();
            }
        }

        /// <summary>
        /// Invoked when the software keyboard is closed.
        /// </summary>
        protected abstract void OnSoftwareKeyboardClosed();

        /// <summary>
        /// Invoked when a key is pressed on the software keyboard.
        /// </summary>
        /// <param name="key">The key pressed.</param>
        protected abstract void OnKeyPressed(Keys key);

        /// <summary>
        /// Handles when the software keyboard is requested to close.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="args">The event arguments.</param>
        private void ActiveSoftwareKeyboardProvider_OnKeyboardClosed(object sender, EventArgs args)
        {
            this.OnSoftwareKeyboardClosed();
        }

        /// <summary>
        /// Handles when a key is pressed on the software keyboard.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="key">The key pressed.</param>
        private void ActiveSoftwareKeyboardProvider_OnKeyPressed(object sender, Keys key)
        {
            this.OnKeyPressed(key);
        }
    }
}
