using System.Collections.Generic;
using Evergine.Common.Graphics;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// A unit of drawing emitted by a mesh processor for one batch: it collects its per-frame
    /// state, reports the passes it draws in and records its draw into a command buffer.
    /// </summary>
    public abstract class RenderUnit
    {
        /// <summary>
        /// Gets the bounds of what this unit draws, or null when unknown.
        /// </summary>
        public virtual BoundingBox? BoundingBox => null;

        /// <summary>
        /// Collects the state of this unit for the draw context.
        /// </summary>
        /// <param name="drawContext">The draw context.</param>
        public abstract void Collect(DrawContext drawContext);

        /// <summary>
        /// Gets whether this unit draws in the given pass.
        /// </summary>
        /// <param name="drawContext">The draw context.</param>
        /// <param name="passId">The pass id.</param>
        /// <returns>True when the pass is available.</returns>
        public abstract bool PassIsAvailable(DrawContext drawContext, int passId);

        /// <summary>
        /// Adds the barriers the resources of this unit need before the pass.
        /// </summary>
        /// <param name="drawContext">The draw context.</param>
        /// <param name="passId">The pass id.</param>
        /// <param name="bufferBarriers">Buffer barriers.</param>
        /// <param name="textureBarriers">Texture barriers.</param>
        public virtual void CollectBarriers(DrawContext drawContext, int passId, List<Evergine.Common.Graphics.Buffer.Barrier> bufferBarriers, List<Texture.Barrier> textureBarriers)
        {
        }

        /// <summary>
        /// Uploads what this unit needs before the render passes begin.
        /// </summary>
        /// <param name="commandBuffer">The command buffer.</param>
        /// <param name="drawContext">The draw context.</param>
        public abstract void Prepare(CommandBuffer commandBuffer, DrawContext drawContext);

        /// <summary>
        /// Records the draw of this unit.
        /// </summary>
        /// <param name="commandBuffer">The command buffer.</param>
        /// <param name="drawContext">The draw context.</param>
        /// <param name="passId">The pass id.</param>
        public abstract void Render(CommandBuffer commandBuffer, DrawContext drawContext, int passId);
    }
}
