/*
 * Binds a rendering surface to a swap chain or frame buffer and mediates frame start, preparation
 * and presentation. Surface resize and info events are stored while a swap chain exists and are
 * applied in Prepare, so the swap chain is rebuilt at a fixed point in the frame instead of inside
 * the event. After a rebuild the frame buffer is taken from the swap chain again and
 * DisplayFrameBufferChanged is raised. Every frame step does nothing while the display is not
 * visible.
 */
using System;
using Evergine.Common.Graphics;
using Evergine.Common.Helpers;
using Evergine.Common.Input.Keyboard;
using Evergine.Common.Input.Mouse;
using Evergine.Common.Input.Pointer;

namespace Evergine.Framework.Graphics
{
    public class Display : DisposableObject
    {
        public SwapChain SwapChain;

        public FrameBuffer FrameBuffer;

        /// <summary>
        /// Set in the constructor when the first color target of the frame buffer has two slices.
        /// </summary>
        protected bool isStereo = false;

        public bool IsStereo => this.isStereo;

        public bool HasFocus { get; internal set; } = false;

        private bool isVisible = false;

        public readonly Surface Surface;

        /// <summary>
        /// Gets the surface width.
        /// </summary>
        public uint Width => this.IsVisible ? this.Surface.Width : 0;

        /// <summary>
        /// Gets the surface height.
        /// </summary>
        public uint Height => this.IsVisible ? this.Surface.Height : 0;

        public event EventHandler<SizeEventArgs> DisplaySizeChanged;

        public event EventHandler<SurfaceInfo> SurfaceInfoChanged;

        public event EventHandler<EventArgs> DisplayFrameBufferChanged;

        public event EventHandler DisplayDisposed;

        /// <summary>
        /// Visible only when the flag is set and the surface exists with non-zero width and height.
        /// </summary>
        public virtual bool IsVisible
        {
            get
            {
                return this.isVisible && this.Surface?.Width > 0 && this.Surface?.Height > 0;
            }

            set
            {
                if (this.isVisible != value)
                {
                    this.isVisible = value;
                    // Listeners get the current size, which is zero when the display has just
                    // become hidden.
                    this.DisplaySizeChanged?.Invoke(this, new SizeEventArgs(this.Width, this.Height));
                }
            }
        }

        /// <summary>
        /// Resize waiting to be applied in the next visible Prepare; it is recorded only when a
        /// swap chain exists.
        /// </summary>
        private Common.Helpers.SizeEventArgs resizeSwapChain;

        #region Input
        /// <summary>
        /// Gets the keyboard dispatcher.
        /// </summary>
        /// <value>
        /// The keyboard dispatcher.
        /// </value>
        public KeyboardDispatcher KeyboardDispatcher => this.Surface.KeyboardDispatcher;

        /// <summary>
        /// Gets the mouse dispatcher.
        /// </summary>
        /// <value>
        /// The mouse dispatcher.
        /// </value>
        public MouseDispatcher MouseDispatcher => this.Surface.MouseDispatcher;

        /// <summary>
        /// Gets the pointer dispatcher.
        /// </summary>
        /// <value>
        /// The pointer dispatcher.
        /// </value>
        public PointerDispatcher TouchDispatcher => this.Surface.TouchDispatcher;
        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="Display"/> class.
        /// </summary>
        /// <param name="surface">The surface.</param>
        /// <param name="swapChain">The swap chain.</param>
        public Display(Surface surface, SwapChain swapChain)
            : this(surface, swapChain?.FrameBuffer)
        {
            // A null swap chain gives a display with no frame buffer.
            this.SwapChain = swapChain;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Display"/> class.
        /// </summary>
        /// <param name="surface">The surface to be used by display.</param>
        /// <param name="frameBuffer">The frame buffer to be associated with display.</param>
        public Display(Surface surface, FrameBuffer frameBuffer)
        {
            // Runs before the surface is assigned, so any size check here sees no surface.
            this.IsVisible = true;
            this.Surface = surface;

            if (this.Surface != null)
            {
                this.Surface.OnSurfaceInfoChanged += this.Surface_OnSurfaceInfoChanged;
                this.Surface.OnScreenSizeChanged += this.SurfaceOnScreenSizeChanged;
            }

            if (frameBuffer != null)
            {
                this.FrameBuffer = frameBuffer;
                // Two slices in the first color target mark a stereo frame buffer.
                this.isStereo = this.FrameBuffer.ColorTargets[0].SliceCount == 2;
            }
        }

        private SurfaceInfo? newSurfacInfo = null;

        /// <summary>
        /// Stores the new surface info for Prepare only when there is a swap chain to rebuild, but
        /// always forwards the event.
        /// </summary>
        private void Surface_OnSurfaceInfoChanged(object sender, SurfaceInfo surfaceInfo)
        {
            if (this.SwapChain != null)
            {
                this.newSurfacInfo = surfaceInfo;
            }

            this.SurfaceInfoChanged?.Invoke(this, surfaceInfo);
        }

        /// <summary>
        /// Same deferral for size changes: the swap chain is resized in Prepare, while listeners
        /// are told at once.
        /// </summary>
        private void SurfaceOnScreenSizeChanged(object sender, SizeEventArgs e)
        {
            if (this.SwapChain != null)
            {
                this.resizeSwapChain = e;
            }

            this.DisplaySizeChanged?.Invoke(this, e);
        }

        public void UpdateFrameBuffer(FrameBuffer frameBuffer)
        {
            this.FrameBuffer = frameBuffer;
            this.DisplayFrameBufferChanged?.Invoke(this, EventArgs.Empty);
        }

        public virtual void InitFrame()
        {
            if (!this.IsVisible)
            {
                return;
            }

            this.SwapChain?.InitFrame();
        }

        /// <summary>
        /// Prepare the surface for the next frame.
        /// </summary>
        public virtual void Prepare()
        {
            if (!this.IsVisible)
            {
                return;
            }

            // A surface-info change takes priority and also discards any pending resize; pending
            // changes stay queued while the display is hidden.
            if (this.newSurfacInfo != null)
            {
                this.SwapChain.RefreshSurfaceInfo(this.newSurfacInfo.Value);
                this.FrameBuffer = this.SwapChain.FrameBuffer;
                this.DisplayFrameBufferChanged?.Invoke(this, EventArgs.Empty);

                this.newSurfacInfo = null;
                this.resizeSwapChain = null;
            }
            else if (this.resizeSwapChain != null)
            {
                this.SwapChain.ResizeSwapChain(this.resizeSwapChain.Width, this.resizeSwapChain.Height);
                this.FrameBuffer = this.SwapChain.FrameBuffer;
                this.DisplayFrameBufferChanged?.Invoke(this, EventArgs.Empty);

                this.resizeSwapChain = null;
            }
        }

        public virtual void BeforePresent()
        {
        }

        /// <summary>
        /// Presents the surface to screen.
        /// </summary>
        public virtual void Present()
        {
            if (this.IsVisible)
            {
                this.SwapChain?.Present();
            }
        }

        /// <summary>
        /// Disposes the swap chain, frame buffer and surface in that order, then notifies
        /// listeners.
        /// </summary>
        protected override void Destroy()
        {
            this.SwapChain?.Dispose();
            this.FrameBuffer?.Dispose();
            this.Surface?.Dispose();
            this.DisplayDisposed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Pumps keyboard, mouse and touch events from the surface; missing dispatchers are
        /// skipped.
        /// </summary>
        public void DispatchInputEvents()
        {
            this.Surface?.KeyboardDispatcher?.DispatchEvents();
            this.Surface?.MouseDispatcher?.DispatchEvents();
            this.Surface?.TouchDispatcher?.DispatchEvents();
        }
    }
}
