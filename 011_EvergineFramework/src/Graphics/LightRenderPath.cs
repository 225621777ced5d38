/*
 * Base for render paths that draw light contexts. The general Render entry casts the draw context
 * to LightDrawContext, which gives null for any other context type, and forwards it to the typed
 * abstract Render, while CreateNewLightDrawContext builds the context that subclasses may replace.
 */
using Evergine.Common.Graphics;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    public abstract class LightRenderPath : RenderPath
    {
        public LightRenderPath(RenderManager renderManager)
            : base(renderManager)
        {
        }

        public override void Render(DrawContext drawContext, CommandBuffer commandBuffer) => this.Render(drawContext as LightDrawContext, commandBuffer);

        public virtual LightDrawContext CreateNewLightDrawContext(RenderPipeline renderPipeline, Light light) => new LightDrawContext(renderPipeline, this, light);

        protected abstract void Render(LightDrawContext drawContext, CommandBuffer commandBuffer);
    }
}
