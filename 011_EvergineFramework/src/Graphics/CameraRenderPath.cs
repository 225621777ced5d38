using System;
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Represents the render path used to render a camera draw context.
    /// </summary>
    public abstract class CameraRenderPath : RenderPath
    {
        protected RenderToFrameBuffer RenderToFrameBuffer;

        /// <inheritdoc />
        public CameraRenderPath(RenderManager renderManager) : base(renderManager)
        {
            // One RenderToFrameBuffer per path handles the final copy for every registered camera
            // context.
            this.RenderToFrameBuffer = new RenderToFrameBuffer(renderManager.GraphicsContext);
        }

        /// <inheritdoc/>
        public override void Render(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            this.CameraRender(drawContext as CameraDrawContext, commandBuffer);
        }

        /// <summary>
        /// Renders the camera draw context to the updated framebuffer
        /// </summary>
        /// <param name="drawContext">Draw context</param>
        /// <param name="commandBuffer">Command buffer</param>
        protected abstract void CameraRender(CameraDrawContext drawContext, CommandBuffer commandBuffer);

        /// <summary>
        /// Called when the pipeline creates a draw context for a new camera.
        /// 
        /// The camera render path subclasses could create an inherited version and override this method.
        /// </summary>
        /// <param name="renderPipeline">The RenderPipeline instance that create this context.</param>
        /// <param name="camera">The camera.</param>
        /// <returns>New draw context.</returns>
        public virtual CameraDrawContext CreateNewCameraDrawContext(RenderPipeline renderPipeline, Camera camera)
        {
            return new CameraDrawContext(renderPipeline, this, camera);
        }

        /// <summary>
        /// Called by the camera draw context to make the final swap from intermediate to final framebuffer.
        /// </summary>
        /// <param name="sender">The CameraDrawContext instance</param>
        /// <param name="e">Empty event args.</param>
        private void DrawContext_OnFrameBufferProcessed(object sender, EventArgs e)
        {
            this.RenderToFrameBuffer.AddDrawContext(sender as CameraDrawContext);
        }

        /// <summary>
        /// Registers the draw context events.
        /// </summary>
        /// <param name="drawContext">Draw context</param>
        public virtual void RegisterDrawContext(CameraDrawContext drawContext)
        {
            drawContext.OnFrameBufferProcessed += this.DrawContext_OnFrameBufferProcessed;
        }

        /// <summary>
        /// Unregisters the draw context events.
        /// </summary>
        /// <param name="cameraDrawContext">Draw context</param>
        public virtual void UnregisterDrawContext(CameraDrawContext cameraDrawContext)
        {
            cameraDrawContext.OnFrameBufferProcessed -= this.DrawContext_OnFrameBufferProcessed;

            // Removing the context from RenderToFrameBuffer keeps it from copying a destroyed
            // context's buffers.
            this.RenderToFrameBuffer?.RemoveDrawContext(cameraDrawContext);
        }

        /// <inheritdoc/>
        protected override void RenderPassesInternal(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            // The camera could render passes to the intermediate framebuffer

            base.RenderPassesInternal(drawContext, commandBuffer);

            // The framebuffer is updated only if it is an intermediate framebuffer 
            // and some postprocess effects have been rendereds in any pass 
            // and no super resolution has been applied.
            this.RenderToFrameBuffer.Transfer(drawContext, commandBuffer);
        }

        /// <inheritdoc/>
        protected override void Destroy()
        {
            base.Destroy();

            this.RenderToFrameBuffer?.Dispose();
        }
    }
}
