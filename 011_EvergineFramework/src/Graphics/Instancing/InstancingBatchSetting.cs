/*
 * Holds a transform offset, an instance count and the render unit for one instancing batch.
 */
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics.Instancing
{
    [StructLayout(LayoutKind.Sequential)]
    internal struct InstancingBatchSetting
    {
        public int TransformOffset;

        public uint InstanceCount;

        public InstancingBatchRenderUnit RenderMesh;
    }
}
