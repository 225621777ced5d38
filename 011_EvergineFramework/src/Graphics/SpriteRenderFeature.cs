using Evergine.Framework.Graphics.Sprite;
using Evergine.Framework.Managers;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// RenderFeature class.
    /// </summary>
    public class SpriteRenderFeature : RenderFeature<SpriteInfo>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="SpriteRenderFeature"/> class.
        /// </summary>
        /// <param name="renderManager">RenderManager instance.</param>
        public SpriteRenderFeature(RenderManager renderManager)
            : base(renderManager)
        {
            // Sprite geometry is built by the registered mesh processor, not by this feature.
            this.RegisterMeshProcessor(new SpriteMeshProcessor());
        }
    }
}
