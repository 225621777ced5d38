using Evergine.Common.Graphics;
using Evergine.Framework.Graphics;

namespace SplatRender.Render
{
    /// <summary>
    /// Gaussian Splatting Render Unit definition.
    /// </summary>
    public class GSRenderUnit : MeshRenderUnit
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="GSRenderUnit"/> class.
        /// </summary>
        public GSRenderUnit()
            : base(1)
        {
        }

        /// <inheritdoc />
        public override void Render(CommandBuffer commandBuffer, DrawContext drawContext, int passId = 0)
        {
            // The base draw must run first; post-render handlers depend on the splats already
            // being recorded in the command buffer.
            base.Render(commandBuffer, drawContext, passId);

            if (this.Info is GSRenderInfo gsRenderInfo)
            {
                // Info of any other type is drawn normally, with no post-render event.
                gsRenderInfo.FireOnPostRender(drawContext, commandBuffer);
            }
        }
    }
}
