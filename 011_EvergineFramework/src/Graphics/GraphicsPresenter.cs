using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Framework.Services;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Holds the displays by name and presents them: the render path draws to the displays
    /// registered here and records its work on <see cref="GraphicsCommandQueue"/>.
    /// </summary>
    public class GraphicsPresenter : Service
    {
        /// <summary>
        /// Work to run once the frame has been presented (for example releasing resources the
        /// frame's commands still used).
        /// </summary>
        public interface IDeferredAction
        {
            /// <summary>
            /// Runs the deferred work.
            /// </summary>
            void ExecuteDeferred();
        }

        private readonly ConcurrentQueue<IDeferredAction> deferredActions = new ConcurrentQueue<IDeferredAction>();

        private CommandQueue graphicsCommandQueue;

        /// <summary>
        /// Raised after every display has been presented.
        /// </summary>
        public event EventHandler OnPresented;

        /// <summary>
        /// Gets the displays by name.
        /// </summary>
        public Dictionary<string, Display> Displays { get; } = new Dictionary<string, Display>();

        /// <summary>
        /// Gets the display that has the focus: the first one added, then the last one clicked.
        /// </summary>
        public Display FocusedDisplay { get; private set; }

        /// <summary>
        /// Gets the graphics command queue, made from the registered graphics context on first use.
        /// </summary>
        public CommandQueue GraphicsCommandQueue
        {
            get
            {
                if (this.graphicsCommandQueue == null)
                {
                    var graphicsContext = Application.Current?.Container.Resolve<GraphicsContext>();
                    this.graphicsCommandQueue = graphicsContext?.Factory.CreateCommandQueue(CommandQueueType.Graphics);
                }

                return this.graphicsCommandQueue;
            }
        }

        /// <summary>
        /// Adds a display under a name.
        /// </summary>
        /// <param name="name">The display name ("DefaultDisplay" for the main one).</param>
        /// <param name="display">The display.</param>
        public void AddDisplay(string name, Display display)
        {
            this.Displays.Add(name, display);
            display.DisplayDisposed += (s, e) => this.RemoveDisplay(name);
            if (display.MouseDispatcher != null)
            {
                display.MouseDispatcher.MouseButtonDown += (s, e) => this.SetFocus(display);
            }

            if (this.FocusedDisplay == null)
            {
                this.SetFocus(display);
            }
        }

        /// <summary>
        /// Gets a display by name.
        /// </summary>
        /// <param name="name">The display name.</param>
        /// <param name="display">The display, when found.</param>
        /// <returns>Whether a display has that name.</returns>
        public bool TryGetDisplay(string name, out Display display)
        {
            return this.Displays.TryGetValue(name, out display);
        }

        /// <summary>
        /// Queues work to run after the next presentation, from any thread (a load's compute work
        /// queues from the load's own thread).
        /// </summary>
        /// <param name="action">The deferred action.</param>
        public void EnqueueDeferredAction(IDeferredAction action)
        {
            this.deferredActions.Enqueue(action);
        }

        /// <summary>
        /// Starts a frame on every display: input events are dispatched, pending size or surface
        /// changes are applied to the swap chains, and the frames begin.
        /// </summary>
        public void InitFrame()
        {
            foreach (var display in this.Displays.Values)
            {
                display.DispatchInputEvents();
                display.Prepare();
                display.InitFrame();
            }
        }

        /// <summary>
        /// Submits the recorded commands, presents every display, runs the deferred actions and
        /// raises <see cref="OnPresented"/>.
        /// </summary>
        public void Present()
        {
            foreach (var display in this.Displays.Values)
            {
                display.BeforePresent();
            }

            this.graphicsCommandQueue?.Submit();

            foreach (var display in this.Displays.Values)
            {
                display.Present();
            }

            while (this.deferredActions.TryDequeue(out var action))
            {
                action.ExecuteDeferred();
            }

            this.OnPresented?.Invoke(this, EventArgs.Empty);
        }

        /// <inheritdoc/>
        protected override void OnDestroy()
        {
            this.graphicsCommandQueue?.Dispose();
            this.graphicsCommandQueue = null;
        }

        private void RemoveDisplay(string name)
        {
            if (this.Displays.TryGetValue(name, out var display))
            {
                this.Displays.Remove(name);
                if (this.FocusedDisplay == display)
                {
                    this.SetFocus(null);
                }
            }
        }

        private void SetFocus(Display display)
        {
            if (this.FocusedDisplay != null)
            {
                this.FocusedDisplay.HasFocus = false;
            }

            this.FocusedDisplay = display;
            if (display != null)
            {
                display.HasFocus = true;
            }
        }
    }
}
