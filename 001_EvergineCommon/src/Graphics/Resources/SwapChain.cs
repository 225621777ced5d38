using System;

namespace Evergine.Common.Graphics
{
    /// <summary>
    /// The presentation chain of a surface. A backend implements frame acquisition and present.
    /// </summary>
    public abstract class SwapChain : IDisposable
    {
        public SwapChainDescription SwapChainDescription;

        public virtual bool VerticalSync { get; set; }

        public GraphicsContext GraphicsContext { get; protected set; }

        protected SwapChain(GraphicsContext context, ref SwapChainDescription description)
        {
            this.GraphicsContext = context;
            this.SwapChainDescription = description;
        }

        /// <summary>
        /// Gets the frame buffer to render the current frame into.
        /// </summary>
        public abstract FrameBuffer FrameBuffer { get; }

        public abstract void InitFrame();

        public abstract void Present();

        public abstract void ResizeSwapChain(uint width, uint height);

        public virtual void RefreshSurfaceInfo(SurfaceInfo surfaceInfo)
        {
            this.SwapChainDescription.SurfaceInfo = surfaceInfo;
        }

        public abstract void Dispose();
    }

    /// <summary>
    /// The parameters of a swap chain.
    /// </summary>
    public struct SwapChainDescription
    {
        public SurfaceInfo SurfaceInfo;
        public uint Width;
        public uint Height;
        public PixelFormat ColorTargetFormat;
        public TextureFlags ColorTargetFlags;
        public PixelFormat DepthStencilTargetFormat;
        public TextureFlags DepthStencilTargetFlags;
        public TextureSampleCount SampleCount;
        public bool IsWindowed;
        public uint RefreshRate;
    }

    /// <summary>
    /// The native handles of the surface a swap chain presents to.
    /// </summary>
    public struct SurfaceInfo
    {
        public SurfaceTypes Type;
        public IntPtr Display;
        public IntPtr Window;
        public IntPtr Context;
        public object CoreWindow;
    }

    public enum SurfaceTypes
    {
        Unknown,
        Win32,
        UWP,
        Xlib,
        Wayland,
        Android,
        IOS,
        MacOS,
        Web,
    }
}
