/*
 * Defines the forward camera path: three passes (depth pre-pass, geometry buffer, default) indexed
 * by the public pass ids, plus a light cache that is refilled before each collection. Pass
 * availability is set once per backend and platform, and drawing picks intermediate or framebuffer
 * viewports before running the passes.
 */
using Evergine.Common;
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    public class ForwardRenderPath : CameraRenderPath
    {
        /// <summary>
        /// Upper bound on lights handled by the forward path.
        /// </summary>
        internal const uint MaxLightCount = 64;

        /// <summary>
        /// These ids equal each pass's index in Passes and are the values ForwardDrawContext
        /// switches on.
        /// </summary>
        public const int Forward_ZPrePass = 0;
        public const int Forward_GBuffer = 1;
        public const int Forward_Default = 2;

        public override int DefaultPathId => ForwardRenderPath.Forward_Default;

        public bool ZPrePassIsEnabled;
        public bool GBufferPassIsEnabled;

        internal LightCache LightCache;

        public ForwardRenderPath(RenderManager renderManager) :
            base(renderManager)
        {
            // The depth pre-pass is off on DirectX11 and Metal and on for every other backend.
            this.ZPrePassIsEnabled =
                renderManager.GraphicsContext.BackendType != GraphicsBackend.DirectX11 &&
                renderManager.GraphicsContext.BackendType != GraphicsBackend.Metal;

            // The geometry buffer pass is enabled only on Windows.
            this.GBufferPassIsEnabled = OperatingSystemHelper.IsOSPlatform(PlatformType.Windows);

            this.Passes = new RenderPass[]
            {
                new ForwardZPrePass(this, ForwardRenderPath.Forward_ZPrePass),
                new ForwardGBufferPass(this, ForwardRenderPath.Forward_GBuffer),
                new ForwardDefaultPass(this, ForwardRenderPath.Forward_Default),
            };

            this.LightCache = new LightCache(renderManager);
        }

        public override void Collect(DrawContext drawContext)
        {
            // Lights are gathered for this context before base.Collect, so the light cache is
            // current when draw contexts build their light masks.
            this.LightCache.Collect();
            this.LightCache.CollectLights(drawContext as CameraDrawContext);
            base.Collect(drawContext);
        }

        protected override void CameraRender(CameraDrawContext drawContext, CommandBuffer commandBuffer)
        {
            // With an intermediate buffer the passes draw into it, so its own viewports and
            // scissors replace the framebuffer's.
            if (drawContext.FrameBuffer.IntermediateBufferAssociated)
            {
                commandBuffer.SetViewports(drawContext.IntermediateViewports);
                commandBuffer.SetScissorRectangles(drawContext.IntermediateScissors);
            }
            else
            {
                commandBuffer.SetViewports(drawContext.FramebufferViewports);
                commandBuffer.SetScissorRectangles(drawContext.FramebufferScissors);
            }

            this.RenderPasses(drawContext, commandBuffer);
        }

        public override CameraDrawContext CreateNewCameraDrawContext(RenderPipeline renderPipeline, Camera camera) => new ForwardDrawContext(renderPipeline, this, camera);

        protected override void Destroy()
        {
            base.Destroy();

            this.LightCache.Dispose();
        }
    }
}
