using Evergine.Common.Graphics;
using System.Runtime.InteropServices;

namespace Evergine.Framework.Graphics.Billboard
{
    /// <summary>
    /// Billboard setitngs.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct BillboardSetting
    {
        /// <summary>
        /// Index offset.
        /// </summary>
        public int IndexOffset;

        /// <summary>
        /// Index count.
        /// </summary>
        public int IndexCount;

        /// <summary>
        /// Billboard texture.
        /// </summary>
        public Texture BillboardTexture;

        /// <summary>
        /// Billboard sampler
        /// </summary>
        public SamplerState BillboardSampler;

        /// <summary>
        /// The resource set.
        /// </summary>
        public ResourceSet ResourceSet;

        /// <summary>
        /// Render unit.
        /// </summary>
        public BillboardRenderUnit RenderUnit;

        /// <summary>
        /// The pipeline state.
        /// </summary>
        public GraphicsPipelineState PipelineState;
    }
}
