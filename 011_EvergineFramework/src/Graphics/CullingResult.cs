/*
 * Holds the output of one culling pass: the visible render objects and lights, with Reset clearing
 * both so the lists can be reused each pass.
 */
using System.Collections.Generic;

namespace Evergine.Framework.Graphics
{
    public class CullingResult
    {
        public RenderObjectSource VisibleMeshes = [];

        public List<Light> VisibleLights = [];

        public void Reset()
        {
            this.VisibleLights.Clear();
            this.VisibleMeshes.Clear();
        }
    }
}
