using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;

namespace SplatRender.Render
{
    /// <summary>
    /// Gaussian Splatting Render Info definition.
    /// </summary>
    public class GSRenderInfo : RenderMeshInfo
    {
        /// <summary>
        /// Delegate for <see cref="OnPostRender"/>
        /// </summary>
        /// <param name="owner">Owner RenderMeshInfo</param>
        /// <param name="drawContext">Current Draw Context.</param>
        /// <param name="commandBuffer">Current Command Buffer.</param>
        public delegate void OnPostRenderDelegate(GSRenderInfo owner, DrawContext drawContext, CommandBuffer commandBuffer);

        /// <summary>
        /// Event called after Rendering.
        /// </summary>
        public event OnPostRenderDelegate OnPostRender;

        /// <summary>
        /// Initializes a new instance of the <see cref="GSRenderInfo"/> class.
        /// </summary>
        public GSRenderInfo(Mesh mesh, Material material) : base(mesh, material)
        {
        }

        /// <summary>
        /// OnPostRender invoke operation.
        /// </summary>
        /// <param name="drawContext">Current Draw Context.</param>
        /// <param name="commandBuffer">Current Command Buffer.</param>
        internal void FireOnPostRender(DrawContext drawContext, CommandBuffer commandBuffer)
        {
            // Raised after the mesh draw on the same command buffer, so handlers can read the
            // results of this draw within the same frame.
            this.OnPostRender?.Invoke(this, drawContext, commandBuffer);
        }
    }
}
