/*
 * Runs five passes, indexed by the constants below, for each camera. It creates a
 * ProgressiveDrawContext per camera, prepares its batches, sets the camera's viewport and runs the
 * passes in array order. When a context reports rebuilt framebuffers, it is added to
 * RenderToFrameBuffer.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;
using Evergine.Framework.Managers;

namespace Typhoon.Features.ProgressiveRendering
{
    public class ProgressiveRenderPath : ForwardRenderPath
    {
        //Constants used as the ids in the array passes
        internal const int ClearDepthBuffer = 0;
        internal const int ReprojectPass = 1;
        internal const int ComputeDepthBuffer = 2;
        internal const int ComposeImage = 3;
        internal const int DefaultRender = 4;

        private readonly Viewport[] viewports;

        public ProgressiveDrawContext DrawContext;

        public ProgressiveRenderPath(RenderManager renderManager)
            : base(renderManager)
        {
            // Each pass sits at the index of its id constant, and
            // ProgressiveDrawContext.GetPassFramebuffer switches on these same ids.
            this.Passes = new RenderPass[]
            {
                new ClearDepthPass(this, ProgressiveRenderPath.ClearDepthBuffer),
                new ReprojectPass(this, ProgressiveRenderPath.ReprojectPass),
                new ComputeDepthPass(this, ProgressiveRenderPath.ComputeDepthBuffer),
                new ComposeImagePass(this, ProgressiveRenderPath.ComposeImage),
                new DefaultRenderPass(this, ProgressiveRenderPath.DefaultRender),
            };
            // One reused slot, refilled from the camera on every CameraRender.
            this.viewports = new Viewport[1];
        }
        public override CameraDrawContext CreateNewCameraDrawContext(RenderPipeline renderPipeline, Camera camera)
        {
            // Overwritten for each camera, so it holds the most recently created context.
            DrawContext = new ProgressiveDrawContext(renderPipeline, this, camera);
            return DrawContext;
        }

        public override void RegisterDrawContext(CameraDrawContext drawContext)
        {
            drawContext.OnFrameBufferProcessed += this.DrawContext_OnFrameBufferProcessed;
        }

        protected override void CameraRender(CameraDrawContext drawContext, CommandBuffer commandBuffer)
        {
            Camera camera = drawContext.Camera;
            drawContext.PrepareBatches(commandBuffer);
        
            this.viewports[0] = camera.ScreenViewport;
            commandBuffer.SetViewports(viewports);

            this.RenderPasses(drawContext, commandBuffer);
        }

        protected override void Destroy()
        {
            base.Destroy();
        }

        private void DrawContext_OnFrameBufferProcessed(object sender, System.EventArgs e)
        {
            ProgressiveDrawContext drawContext = sender as ProgressiveDrawContext;
            // Contexts raise this event at the end of CreateFrameBuffers, which attaches exactly
            // one color texture.
            if (drawContext.HighResolutionIntermediateFrameBuffer.ColorTargets.Length == 1)
            {
                this.RenderToFrameBuffer.AddDrawContext(drawContext);
            }
        }
    }
}
