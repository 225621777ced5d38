/*
 * Render feature for PostProcessingGraphInfo objects; its only registered processor is a
 * PostProcessingGraphProcessor.
 */
using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    public class PostProcessingGraphRenderFeature : RenderFeature<PostProcessingGraphInfo>
    {
        public PostProcessingGraphRenderFeature(RenderManager renderManager) : base(renderManager)
        {
            this.RegisterMeshProcessor(new PostProcessingGraphProcessor());
        }
    }
}
