/*
 * Base for 3D drawables, which cast shadows by default and draw no debug lines.
 */
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    /// <summary>
    /// Drawable3D component
    /// </summary>
    public abstract class Drawable3D : Drawable
    {
        public RenderFlags RenderFlags { get; set; } = RenderFlags.CastShadows;

        protected override void DrawDebugLines()
        {
            // Nothing here.
        }
    }
}
