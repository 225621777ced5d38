namespace Evergine.Framework.Graphics.Instancing
{
    /// <summary>
    /// Mesh render unit drawing the instances of one instancing batch.
    /// </summary>
    internal class InstancingBatchRenderUnit : MeshRenderUnit
    {
        public InstancingBatchRenderUnit(uint instanceCount)
            : base(instanceCount)
        {
        }
    }
}
