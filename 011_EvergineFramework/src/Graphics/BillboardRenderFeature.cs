/*
 * Render feature for BillboardInfo objects; its only registered mesh processor is a
 * BillboardMeshProcessor.
 */
using Evergine.Framework.Graphics.Billboard;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    public class BillboardRenderFeature : RenderFeature<BillboardInfo>
    {
        public BillboardRenderFeature(RenderManager renderManager) : base(renderManager)
        {
            this.RegisterMeshProcessor(new BillboardMeshProcessor());
        }
    }
}
