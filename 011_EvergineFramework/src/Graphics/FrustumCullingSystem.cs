/*
 * Frustum culling: keeps objects whose bounds meet the draw context's frustum, or that contain its
 * position for the contained mode, and lights that intersect the frustum. Inactive objects and
 * those excluded by the context filter are always dropped.
 */
using System.Collections.Generic;
using Evergine.Mathematics;

namespace Evergine.Framework.Graphics
{
    public class FrustumCullingSystem : CullingSystem
    {
        public override void CullObjects(DrawContext drawContext, RenderObjectSource[] renderObjectSources, RenderObjectSource visibleObjects)
        {
            visibleObjects.Clear();
            var boundingFrustum = drawContext.BoundingFrustum;
            for (int i = 0; i < renderObjectSources.Length; i++)
            {
                RenderObjectSource renderManager = renderObjectSources[i];

                for (int j = 0; j < renderManager.Count; ++j)
                {
                    RenderObjectInfo obj = renderManager.Items[j];
                    if (obj.IsActive && !drawContext.FilterObjects(obj))
                    {
                        // Objects with culling disabled are always kept.
                        if (obj.IsCullingEnabled)
                        {
                            BoundingBox? objectAABB = obj.BoundingBox;
                            switch (obj.CullingType)
                            {
                                // Kept only when the draw context position lies inside the
                                // object's box; this mode needs a bounding box.
                                case RenderObjectInfo.CullingTypes.ObjectContained:
                                    {
                                        if (objectAABB.Value.Contains(drawContext.Position) == ContainmentType.Contains)
                                        {
                                            visibleObjects.Add(obj);
                                        }

                                        break;
                                    }

                                case RenderObjectInfo.CullingTypes.None:
                                case RenderObjectInfo.CullingTypes.ObjectIntersected:
                                default:
                                    {
                                        // For a directional light's shadow pass the far plane is
                                        // ignored, so objects beyond it can still cast shadows.
                                        var ignoreFarPlane = drawContext is LightDrawContext cullingLightDrawContext && cullingLightDrawContext.Light.LightType == LightType.DirectionalLight;
                                        // An object without a bounding box cannot be tested and is
                                        // kept.
                                        if (!objectAABB.HasValue || boundingFrustum.Intersects(objectAABB.Value, ignoreFarPlane))
                                        {
                                            visibleObjects.Add(obj);
                                        }

                                        break;
                                    }
                            }
                        }
                        else
                        {
                            visibleObjects.Add(obj);
                        }
                    }
                }
            }
        }

        public override void CullLights(DrawContext drawContext, List<Light> lights, List<Light> visibleLights)
        {
            visibleLights.Clear();
            BoundingFrustum boundingFrustum = drawContext.BoundingFrustum;
            for (int i = 0; i < lights.Count; i++)
            {
                var light = lights[i];

                // Started lights are kept only when their own volume test meets the frustum.
                if (light.IsStarted && light.Intersects(ref boundingFrustum))
                {
                    visibleLights.Add(light);
                }
            }
        }
    }
}
