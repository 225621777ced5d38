/*
 * Base for strategies that filter render objects and lights for a draw context, writing the
 * survivors into caller-supplied lists.
 */
using System.Collections.Generic;

namespace Evergine.Framework.Graphics
{
    public abstract class CullingSystem
    {
        public abstract void CullObjects(DrawContext drawContext, RenderObjectSource[] mesheSources, RenderObjectSource visibleObjects);

        public abstract void CullLights(DrawContext drawContext, List<Light> lights, List<Light> visibleLights);
    }
}
