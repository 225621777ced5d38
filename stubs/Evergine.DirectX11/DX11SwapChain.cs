// Plain stand-in: the DirectX 11 swap chain; its frame buffer is a CPU-memory colour and depth texture pair, and Present shows nothing.
using System;
using System.Diagnostics;
using System.Threading;
using Evergine.Common.Graphics;

namespace Evergine.DirectX11
{
    /// <summary>
    /// A swap chain whose frame buffer is made from its description. Present counts the frames
    /// handed to it.
    /// </summary>
    public class DX11SwapChain : SwapChain
    {
        private readonly Stopwatch presentClock = Stopwatch.StartNew();
        private FrameBuffer frameBuffer;

        public DX11SwapChain(DX11GraphicsContext context, ref SwapChainDescription description)
            : base(context, ref description)
        {
            this.CreateFrameBuffer();
        }

        public override FrameBuffer FrameBuffer => this.frameBuffer;

        /// <summary>
        /// Gets how many frames were presented.
        /// </summary>
        public int PresentCount { get; private set; }

        /// <summary>
        /// Gets how many frames were begun.
        /// </summary>
        public int FrameCount { get; private set; }

        public override void InitFrame()
        {
            this.FrameCount++;
        }

        /// <summary>
        /// With vertical sync on, waits for the next refresh interval, as a synced present does.
        /// </summary>
        public override void Present()
        {
            if (this.VerticalSync && this.SwapChainDescription.RefreshRate > 0)
            {
                var interval = TimeSpan.FromSeconds(1.0 / this.SwapChainDescription.RefreshRate);
                var wait = interval - this.presentClock.Elapsed;
                if (wait > TimeSpan.Zero)
                {
                    Thread.Sleep(wait);
                }

                this.presentClock.Restart();
            }

            this.PresentCount++;
        }

        public override void ResizeSwapChain(uint width, uint height)
        {
            this.SwapChainDescription.Width = width;
            this.SwapChainDescription.Height = height;
            this.frameBuffer?.Dispose();
            this.CreateFrameBuffer();
        }

        private void CreateFrameBuffer()
        {
            ref var d = ref this.SwapChainDescription;
            var factory = this.GraphicsContext.Factory;
            var colorDescription = new TextureDescription
            {
                Type = TextureType.Texture2D,
                Format = d.ColorTargetFormat,
                Width = Math.Max(1, d.Width),
                Height = Math.Max(1, d.Height),
                Depth = 1,
                ArraySize = 1,
                MipLevels = 1,
                Flags = d.ColorTargetFlags,
                SampleCount = d.SampleCount,
            };
            var color = factory.CreateTexture(ref colorDescription, "SwapChainColor");

            FrameBufferAttachment? depth = null;
            if (d.DepthStencilTargetFormat != PixelFormat.Unknown)
            {
                var depthDescription = colorDescription;
                depthDescription.Format = d.DepthStencilTargetFormat;
                depthDescription.Flags = d.DepthStencilTargetFlags;
                depth = new FrameBufferAttachment(factory.CreateTexture(ref depthDescription, "SwapChainDepth"));
            }

            this.frameBuffer = new DX11FrameBuffer(depth, new[] { new FrameBufferAttachment(color) })
            {
                BelongsToSwapChain = true,

                // The camera renders into an intermediate frame buffer that is copied here.
                IntermediateBufferAssociated = true,
            };
        }

        public override void Dispose()
        {
            this.frameBuffer?.Dispose();
        }
    }
}
