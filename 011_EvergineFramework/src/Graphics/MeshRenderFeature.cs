/*
 * Render feature for RenderMeshInfo objects with two mesh processors, a default one and a dynamic
 * batching one, kept ordered by descending Priority.
 */
using Evergine.Framework.Graphics.Batchers;
using Evergine.Framework.Graphics.Instancing;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    public class MeshRenderFeature : RenderFeature<RenderMeshInfo>
    {
        public MeshRenderFeature(RenderManager renderManager) : base(renderManager)
        {
            RegisterMeshProcessor(new DefaultMeshProcessor());
            RegisterMeshProcessor(new DynamicBatchMeshProcessor());
        }
    }
}
