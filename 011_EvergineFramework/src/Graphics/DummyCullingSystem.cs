/*
 * Culling strategy that keeps every active, unfiltered object and every started light, with no
 * spatial test.
 */
using System.Collections.Generic;

namespace Evergine.Framework.Graphics
{
    public class DummyCullingSystem : CullingSystem
    {
        public override void CullObjects(DrawContext drawContext, RenderObjectSource[] mesheSources, RenderObjectSource visibleObjects)
        {
            // Output lists are cleared first, so the caller can reuse them every frame.
            visibleObjects.Clear();

            for (int i = 0; i < mesheSources.Length; i++)
            {
                var source = mesheSources[i];

                for (int j = 0; j < source.Count; ++j)
                {
                    var obj = source.Items[j];
                    // A true result from FilterObjects excludes the object from this context.
                    if (obj.IsActive && !drawContext.FilterObjects(obj))
                    {
                        visibleObjects.Add(obj);
                    }
                }
            }
        }

        public override void CullLights(DrawContext drawContext, List<Light> lights, List<Light> visibleLights)
        {
            visibleLights.Clear();

            for (int i = 0; i < lights.Count; i++)
            {
                var light = lights[i];
                // Lights are kept only after they have started.
                if (light.IsStarted)
                {
                    visibleLights.Add(light);
                }
            }
        }
    }
}
